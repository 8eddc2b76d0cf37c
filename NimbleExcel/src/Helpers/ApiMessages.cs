/*
 * Holds fixed user-facing message texts for account deactivation, refused app access (disabled,
 * expired licence, licence not found, closed session) and a retry notice. There is no logic here.
 */
namespace Helpers {
    class ApiMessages {
        public const string DeactivateSuccessMessage = "Please check your email box or wait for SMS with deactivation links.";
        public const string GetAppAccess_AccessDisabled = "Access disabled. Please contact administrator.";
        public const string GetAppAccess_licenseExpired = "License was expired. Please contact administrator.";
        public const string GetAppAccess_notFound = "License wasn't found.";
        public const string GetAppAccess_SessionClosed = "Access Denied. Session closed.";
        public const string TryAgain = "Try request data in next moment. Request in progress.";

    }
}
