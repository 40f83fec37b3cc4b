#region Using Statements

using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.Huxley.API.Entities;

#endregion Using Statements
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using CardType = VALNEVIK.Huxley.API.Entities.CardType;
   

    /// <summary>
    /// Provides common methods used by the Contact Adapters
    /// </summary>
    public static class ContactCommonUtils
    {
        
        /// <summary>
        /// Determines if the requests querying should filter by ContactTypes by
        /// checking for scopes.
        /// If only "CompanyFile" scope is included, then it is considered invalid.
        /// </summary>
        public static bool ShouldFilterByContactType(string[] scopesList)
        {
           // Returns false for null, for empty, or for exactly one scope equal to CompanyFile. Any
           // other list filters, including CompanyFile plus other scopes. Equals compares
           // case-sensitively.
           return scopesList != null && scopesList.Length != 0
                                      && !(scopesList.Length == 1 && scopesList[0].Equals(SubscriptionScopes.CompanyFile.ToString()));
        }

        /// <summary>
        /// Maps the api scopes to the corresponding huxley card type
        /// </summary>
        public static List<CardType> MapScopesToCardTypes(string[] scopesList)
        {
            // Scopes missing from the map are ignored and duplicates collapse. For example,
            // CompanyFile plus the customer scope gives [Customer]. A null list throws.
            var scopeToCardTypeMap = new Dictionary<string, CardType>
            {
                {SubscriptionScopes.SMEContactsPersonal.Key(), CardType.Personal},
                {SubscriptionScopes.SMEContactsSupplier.Key(), CardType.Supplier},
                {SubscriptionScopes.SMEContactsCustomer.Key(), CardType.Customer},
                {SubscriptionScopes.SMEContactsEmployee.Key(), CardType.Employee}
            };

            return scopesList.Where(scope => scopeToCardTypeMap.ContainsKey(scope)).Select(scope => scopeToCardTypeMap[scope]).Distinct().ToList();
        }
    }
}
