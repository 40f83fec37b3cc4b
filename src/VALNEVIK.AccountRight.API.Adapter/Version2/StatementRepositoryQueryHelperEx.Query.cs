/*
 * Serves statements through customer lookups: a statement's key and its form info both resolve a
 * customer UID to the customer card's record id, while listing or fetching statements as entities
 * is refused.
 */
using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// A statement is printed for a customer: its UID is the customer's, and its record the customer's card.
    /// </summary>
    internal partial class StatementRepositoryQueryHelperEx<TEntity>
    {
        public int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            // A key that is not a GUID gives null rather than throwing.
            return Guid.TryParse(surrogateKey, out var uid) ? GetCustomerRecordId(accountRightCompanyFile, uid) : null;
        }

        /// <summary>
        /// Statements are served as documents only.
        /// </summary>
        public IQueryable<TEntity> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null)
        {
            throw new ResourceNotSupportedException();
        }

        /// <summary>
        /// Statements are served as documents only.
        /// </summary>
        public TEntity GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null)
        {
            throw new ResourceNotSupportedException();
        }

        public CustomerFormInfo GetCustomerFormInfo(IApiCompanyFile context, Guid id, string templateName)
        {
            // The cast throws InvalidCastException if the context is some other IApiCompanyFile.
            var recordId = GetCustomerRecordId((ApiCompanyFile)context, id);

            // A UID with no customer card gives null instead of a form info.
            return recordId.HasValue
                ? new CustomerFormInfo
                      {
                          RecordId = recordId.Value,
                          PrintedForm = templateName
                      }
                : null;
        }

        private static int? GetCustomerRecordId(ApiCompanyFile apiCompanyFile, Guid uid)
        {
            // An empty Guid returns null without a lookup. Otherwise the card is looked up by UID
            // with the customer card type, using a new SurrogateKeyHelper rather than one taken
            // from a command context.
            return uid == Guid.Empty ? null : new SurrogateKeyHelper().GetCardId(apiCompanyFile, uid, null, VALNEVIK.Huxley.API.Entities.CardType.Customer);
        }
    }
}
