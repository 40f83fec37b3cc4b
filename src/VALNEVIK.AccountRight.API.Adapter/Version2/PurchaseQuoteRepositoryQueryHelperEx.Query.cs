/*
 * Reads purchase quotes through the purchase order query helpers. Orders picks the item,
 * professional or service order helper from TQuote, as a nested subclass whose status predicate is
 * the quote status, and hands it the current request context. The key lookup, the list read and
 * the single read each get a fresh helper from Orders and call it through IQuotes, so all layouts
 * share one path. Orders that come back are turned into TQuote by ToQuote, which copies properties
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using HuxleyPurchaseOrderStatus = VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The reads of purchase quotes. A purchase quote is a PurchaseOrder row of status Quote (the forms engine prints it from
    /// that row, as it prints an order): the purchase order query helper of the quote's layout reads it with its lines and
    /// OData filter, narrowed to quotes, and the quote takes over the order's members of its own names.
    /// </summary>
    internal partial class PurchaseQuoteRepositoryQueryHelperEx<TQuote>
    {
        /// <summary>
        /// One predicate shared by all three nested helpers, with the Quote status compared as its
        /// int value.
        /// </summary>
        private static readonly IPredicate QuoteStatus = PurchaseOrderFields.Status == (int)HuxleyPurchaseOrderStatus.Quote;

        private int? QuoteRecordId(ApiCompanyFile apiCompanyFile, string surrogateKey)
            => Orders().GetPrimaryKeyValue(apiCompanyFile, surrogateKey);

        /// <summary>
        /// ToList runs the order query once and maps each row, so the result is an in-memory
        /// queryable and anything composed on it later runs in memory, not in the database.
        /// </summary>
        private IQueryable<TQuote> ReadQuotes(ApiCompanyFile apiCompanyFile, ODataQueryOptions options)
            => Orders().Read(apiCompanyFile, options).Select(ToQuote).ToList().AsQueryable();

        private TQuote ReadQuote(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options)
            => ToQuote(Orders().Read(apiCompanyFile, id, options));

        /// <summary>The order query helper of the quote's layout, reading quotes, for one read.</summary>
        private IQuotes Orders()
        {
            IQuotes orders;
            // Only PurchaseQuoteItem and PurchaseQuoteProfessional are matched; any other TQuote
            // gets the service helper.
            if (typeof(TQuote) == typeof(PurchaseQuoteItem))
                orders = new ItemQuotes();
            else if (typeof(TQuote) == typeof(PurchaseQuoteProfessional))
                orders = new ProfessionalQuotes();
            else
                orders = new ServiceQuotes();
            // The helpers are built with a null constructor argument, so the request context is
            // set here before any read; a new helper per call picks up the context current at that
            // moment.
            orders.ApiRequestContext = ApiRequestContext;
            return orders;
        }

        private static TQuote ToQuote(PurchaseOrder order)
        {
            // A single read that finds nothing stays null instead of becoming an empty quote.
            if (order == null)
                return null;
            // TQuote needs a public parameterless constructor, or this throws.
            var quote = Activator.CreateInstance<TQuote>();
            // Each public property of TQuote must exist under the same name on the order's runtime
            // type and accept that value's type; for a missing one GetProperty returns null and
            // the GetValue call throws.
            foreach (var member in typeof(TQuote).GetProperties())
                member.SetValue(quote, order.GetType().GetProperty(member.Name).GetValue(order));
            return quote;
        }

        /// <summary>
        /// Common face of the three nested helpers: GetPrimaryKeyValue and the context setter come
        /// from their order helper bases, and each adds the two Read methods.
        /// </summary>
        private interface IQuotes
        {
            IApiRequestContext ApiRequestContext { set; }

            int? GetPrimaryKeyValue(ApiCompanyFile apiCompanyFile, string surrogateKey);

            IEnumerable<PurchaseOrder> Read(ApiCompanyFile apiCompanyFile, ODataQueryOptions options);

            PurchaseOrder Read(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options);
        }

        private sealed class ServiceQuotes : PurchaseOrderServiceRepositoryQueryHelperEx, IQuotes
        {
            public ServiceQuotes() : base(null)
            {
            }

            protected override IPredicate StatusPredicate => QuoteStatus;

            public IEnumerable<PurchaseOrder> Read(ApiCompanyFile apiCompanyFile, ODataQueryOptions options) => GetEntities(apiCompanyFile, options);

            public PurchaseOrder Read(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options) => GetEntity(apiCompanyFile, id, options);
        }

        private sealed class ItemQuotes : PurchaseOrderItemRepositoryQueryHelperEx, IQuotes
        {
            public ItemQuotes() : base(null)
            {
            }

            protected override IPredicate StatusPredicate => QuoteStatus;

            public IEnumerable<PurchaseOrder> Read(ApiCompanyFile apiCompanyFile, ODataQueryOptions options) => GetEntities(apiCompanyFile, options);

            public PurchaseOrder Read(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options) => GetEntity(apiCompanyFile, id, options);
        }

        private sealed class ProfessionalQuotes : PurchaseOrderProfessionalRepositoryQueryHelperEx, IQuotes
        {
            public ProfessionalQuotes() : base(null)
            {
            }

            protected override IPredicate StatusPredicate => QuoteStatus;

            public IEnumerable<PurchaseOrder> Read(ApiCompanyFile apiCompanyFile, ODataQueryOptions options) => GetEntities(apiCompanyFile, options);

            public PurchaseOrder Read(ApiCompanyFile apiCompanyFile, Guid id, ODataQueryOptions options) => GetEntity(apiCompanyFile, id, options);
        }
    }
}
