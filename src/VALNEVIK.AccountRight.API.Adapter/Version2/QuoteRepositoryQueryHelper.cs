/*
 * Generic query helper for quote entities, implementing ICustomerFormQueryHelper for any reference
 * type that implements IEntityUid. The class is partial; this part holds a settable API request
 * context and a constructor that takes a log writer.
 */
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Interfaces.Transactions;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteRepositoryQueryHelperEx<TQuote> : ICustomerFormQueryHelper<TQuote>
        where TQuote : class, IEntityUid
    {
        /// <summary>
        /// Public setter, so the request context is supplied after construction rather than through
        /// the constructor.
        /// </summary>
        public IApiRequestContext ApiRequestContext { get; set; }

        public QuoteRepositoryQueryHelperEx(IApiRequestLogWriter logWriter)
        {

        }
    }
}
