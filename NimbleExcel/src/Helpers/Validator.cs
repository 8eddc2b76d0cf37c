/*
 * Validates phone and email text. The phone pattern takes an optional leading plus, then digits
 * each optionally followed by one dash, with spaces allowed; empty text also matches.
 */
namespace Helpers{
    using System;
    using System.Net.Mail;
    using System.Text.RegularExpressions;

    class Validator
    {
        public static bool IsPhoneNumber(string number)
        {
            return Regex.Match(number, @"^\+{0,1}(\s*\d\-{0,1}\s*)*$").Success;
        }

        public static bool IsValidEmail(string value)
        {
            try
            {
                // Any constructor failure, including null or empty input, is returned as false.
                var addr = new System.Net.Mail.MailAddress(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
