// Stand-in for Huxley's e-mail utility: whether text is an e-mail address.
using System;
using System.Net.Mail;

namespace VALNEVIK.Huxley.Utilities
{
    public static class EmailUtility
    {
        /// <summary>True for a single e-mail address (user@domain, the domain with a dot), without a display name.</summary>
        public static bool IsValidEmailAddress(string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
                return false;
            var text = emailAddress.Trim();
            try
            {
                var address = new MailAddress(text);
                return address.Address == text && address.Host.Contains(".") && !address.Host.StartsWith(".") && !address.Host.EndsWith(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
