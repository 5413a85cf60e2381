/*
 * Checks whether text is exactly one plain email address by parsing it with MailAddress.
 */
using BelraRo.Core.Helpers;
using System.Net.Mail;

namespace BelraRo.Helpers
{
    public class ValidationHelpers
    {
        public ValidationHelpers()
        {
        }

        public static bool ValidateEmail(string EmailString)
        {
            try
            {
                MailAddress a = new MailAddress(EmailString);
                return a.Address == EmailString;
            }
            catch
            {
                return false;
            }
        }
    }
}
