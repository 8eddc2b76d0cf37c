/*
 * Factory methods that construct the about, diagnostic message, register, licence transfer and
 * transfer-complete forms, passing on the licence info, client or email each one takes. Four of
 * them return the form through an interface, so callers reach it only through that interface. The
 * about form comes back as a plain Windows Forms Form.
 */
namespace Helpers{
    using nimbleStreamClient;
    using System.Windows.Forms;
    using AboutForm = Forms_Nimble.About;
    using RegisterForm = Forms_Nimble.Register;
    using LicenseTransferForm = Forms_Nimble.LicenseTransfer;
    using LicenseTransferCompletedForm = Forms_Nimble.LicenseTransferComplete;
    using DiagnosticMessageForm = Forms_Nimble.DiagnosticMessage;

    public static class UiHelper {
        public static Form GetAboutForm(LicenseInfo info)
        {
            return new AboutForm(info);
        }

        public static IDiagnosticMessage GetDiagnosticMessageForm(string message)
        {
            return new DiagnosticMessageForm(message);
        }

        public static ILicenseTransfer GetLicenseTransferForm(Client client, string email, LicenseInfo licenseInfo)
        {
            return new LicenseTransferForm(client, email, licenseInfo);
        }

        public static IRegister GetRegisterForm()
        {
            return new RegisterForm();
        }

        public static ILicenseTransferComplete GetLicenseTransferCompletedForm()
        {
            return new LicenseTransferCompletedForm();
        }
    }
}
