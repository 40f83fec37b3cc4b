using System.Text;

namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// The scopes an API subscription grants; a request carries the keys of its scopes.
    /// </summary>
    public enum SubscriptionScopes
    {
        CompanyFile,
        SMEContactsCustomer,
        SMEContactsSupplier,
        SMEContactsEmployee,
        SMEContactsPersonal
    }

    public static class SubscriptionScopesExtensions
    {
        /// <summary>
        /// The scope's key as requests carry it: the words of its name in lower case joined by hyphens
        /// (SMEContactsCustomer: "sme-contacts-customer").
        /// </summary>
        public static string Key(this SubscriptionScopes scope)
        {
            var name = scope.ToString();
            var key = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                var c = name[i];
                var startsWord = i > 0 && char.IsUpper(c)
                    && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1])));
                if (startsWord)
                {
                    key.Append('-');
                }

                key.Append(char.ToLowerInvariant(c));
            }

            return key.ToString();
        }
    }
}
