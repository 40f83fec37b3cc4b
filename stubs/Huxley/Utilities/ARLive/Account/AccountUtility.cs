// Stand-in for AccountRight Live's account utilities: an account's display id from its type and number, and back.
using System.Globalization;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.Utilities.ARLive.Account
{
    public static class AccountUtility
    {
        private static readonly Regex NumberedIdentifier = new Regex(@"^\s*[1-9]-(\d{1,4})\s*$");

        /// <summary>The display id "type-number", the number four digits (e.g. 1, 1100: "1-1100").</summary>
        public static string FormatAccountNumber(int accountType, int accountNumber)
            => string.Format(CultureInfo.InvariantCulture, "{0}-{1:D4}", accountType, accountNumber);

        /// <summary>The number of a "type-number" display id (e.g. "1-1100": 1100); -1 for an id of another form.</summary>
        public static int GetIntAccountNumberFromIdentifier(string identifier)
        {
            var match = identifier == null ? null : NumberedIdentifier.Match(identifier);
            return match != null && match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : -1;
        }
    }
}
