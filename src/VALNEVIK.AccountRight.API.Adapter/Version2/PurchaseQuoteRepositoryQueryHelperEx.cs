/*
 * Generic query helper shared by every purchase quote type. It forwards surrogate key lookups to
 * QuoteRecordId, list reads to ReadQuotes and single reads to ReadQuote, passing the OData options
 * along unchanged.
 */
using System;

using System.Web.Http.OData.Query;
using  VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using SD.LLBLGen.Pro.QuerySpec;

namespace  VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseQuoteRepositoryQueryHelperEx<TQuote> : ICustomerFormQueryHelper<TQuote> where TQuote : class, IEntityUid
    {
        public PurchaseQuoteRepositoryQueryHelperEx(IApiRequestLogWriter logWriter)
        {
        }

        #region IQueryHelperEx<TQuote> Members

        public int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey)
        {
            // The surrogate key goes through as a raw string, unlike the employee payment helper,
            // which parses a Guid before looking anything up.
            return QuoteRecordId(accountRightCompanyFile, surrogateKey);
        }

        /// <summary>
        /// Unlike the employee payment helper, this one hands the OData options to the read methods
        /// instead of discarding them.
        /// </summary>
        public System.Linq.IQueryable<TQuote> GetEntities(ApiCompanyFile apiCompanyFile, ODataQueryOptions options = null)
        {
            return ReadQuotes(apiCompanyFile, options);
        }

        public TQuote GetEntity(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options = null)
        {
            return ReadQuote(apiCompanyFile, id, options);
        }

        public IApiRequestContext ApiRequestContext
        {
            get;
            set;
        }

        #endregion
    }
}
