/*
 * Builds API v2 item quotes from the company file. GetEntities first loads every tax code and
 * account link once, then the base query fetches quote headers, which ApplyLayoutFilter limits to
 * the item layout. FetchQuoteLines loads the lines of all matching quotes in one query, grouped by
 * parent quote. MapEntity copies the header fields and pairs each line with its subtotal by a left
 * join. It sorts the lines by line number and builds each as a service or item line, taking tax
 * code and account from the cached dictionaries. The Combined* overrides add item columns and left
 * joins to the base header and line projections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Utilities;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using HelperClasses = VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using FactoryClasses = VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <inheritdoc />
    internal partial class QuoteItemRepositoryQueryHelperEx : QuoteRepositoryQueryHelperBaseEx<QuoteItem, ItemQuoteDto, ItemQuoteLineDto>
    {
        // Several of the subqueries of data collected for each line are collected in bulk upfront using dictionaries
        // so only the relevant data is fetched once per query and not once per row.
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;
        /// <summary>
        /// Keyed by account record id, and a line with no AccountId looks up key 0. Both
        /// dictionaries are replaced on each GetEntities call, so an instance holds the links of
        /// its latest query.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;

        /// <inheritdoc />
        public QuoteItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <inheritdoc />
        protected override IEnumerable<QuoteItem> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // This adapter serves only the two link lookups and is disposed before the base query
            // runs.
            using (var a = new ApiAdapter(apiCompanyFile))
            {
                // Fetches all the Taxcodes and Accounts for the whole query upfront so we only need to fetch once
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(a);
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(a);
            }

            // This runs only after both dictionaries are filled, because the line builders called
            // during mapping index into them.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        /// <inheritdoc />
        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // Only include item quotes
            return new PredicateExpression(new FieldCompareValuePredicate(
                Functions.Coalesce(HelperClasses.SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Undefined),
                null,
                ComparisonOperator.Equal,
                LayoutType.Item));
        }

        /// <inheritdoc />
        protected override Dictionary<int, List<ItemQuoteLineDto>> FetchQuoteLines(
            IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The lines of every matching quote come back in a single query and are bucketed by
            // parent quote id. A quote with no lines gets no key here.
            return adapter.FetchQuery<ItemQuoteLineDto>(QuoteLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentSaleQuoteId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <inheritdoc />
        protected override void MapEntity(
            QuoteItem entity,
            ItemQuoteDto quote,
            IList<ItemQuoteLineDto> lines,
            IList<SubTotalQueryDto> subtotals)
        {
            entity.Comment = quote.Comment;
            // DeliveryIntention is held as a DocumentAction and is converted to the contract's
            // delivery status on this line.
            entity.DeliveryStatus = quote.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = quote.PromisedDate;
            entity.ShipToAddress = quote.ShipToAddress;
            entity.ShippingMethod = quote.ShippingMethod;
            // GroupJoin followed by SelectMany over DefaultIfEmpty acts as a left outer join. A
            // line with no subtotal is kept and paired with null, and a line matching two
            // subtotals would appear twice. Lines are then sorted by LineNumber, so stored order
            // 3, 1, 2 becomes 1, 2, 3. Each line is priced from entity.IsTaxInclusive as it stands
            // when this runs.
            entity.Lines = lines.GroupJoin(subtotals, line => line.RecordId, subtotal => subtotal.RecordId, (line, ps) => new { line, ps })
                .SelectMany(a => a.ps.DefaultIfEmpty(), (a, p) => new { a.line, p })
                .OrderBy(a => a.line.LineNumber)
                .Select(a => MapLine(a.line, a.p, entity.IsTaxInclusive)).ToArray();
        }

        private QuoteItemLine MapLine(ItemQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            // Only ServiceLine rows go to the service builder, and every other line type is built
            // as an item line.
            return quoteLineDto.Type == SaleQuoteLineTypes.ServiceLine
                ? BuildServiceLine(quoteLineDto, subTotal, isTaxInclusive)
                : BuildItemLine(quoteLineDto, subTotal, isTaxInclusive);
        }

        /// <summary>
        /// Missing discount, ship quantity and unit amounts default to 0. UnitCount is always null
        /// for these lines.
        /// </summary>
        private QuoteItemLine BuildItemLine(ItemQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            // subTotal is null when the left join in MapEntity found no match, and the tax code id
            // is then read through Maybe and ?? with 0 as the fallback key. Job and Item links are
            // built only when their UID is present, and it is null when the left joins found no
            // row.
            return new QuoteItemLine
            {
                RowID = quoteLineDto.RecordId,
                RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                Description = quoteLineDto.Description,
                Type = quoteLineDto.Type.MapToQuoteLineType(),
                DiscountPercent = quoteLineDto.DiscountPercent ?? 0,
                ShipQuantity = quoteLineDto.ShipQuantity ?? 0,
                UnitOfMeasure = quoteLineDto.UnitOfMeasure,
                UnitCount = null,
                UnitPrice = isTaxInclusive ? quoteLineDto.UnitAmountInclusive ?? 0 : quoteLineDto.UnitAmount ?? 0,
                Total = GetLineTotal(subTotal, isTaxInclusive),
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId ?? 0)].TaxCodeLink,
                Job = quoteLineDto.JobUid == null
                    ? null
                    : new JobLink { Name = quoteLineDto.JobName, Number = quoteLineDto.JobNumber, UID = quoteLineDto.JobUid ?? Guid.Empty },
                Item = quoteLineDto.ItemUid == null
                    ? null
                    : new ItemLink { Name = quoteLineDto.ItemName, Number = quoteLineDto.ItemNumber, UID = quoteLineDto.ItemUid ?? Guid.Empty },
                Account = _accountLinks[quoteLineDto.AccountId ?? 0]
            };
        }

        /// <summary>
        /// Unlike item lines, service lines carry UnitCount and have no Item link. They report a
        /// ship quantity of zero, built with a scale of six decimal places.
        /// </summary>
        private QuoteItemLine BuildServiceLine(ItemQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            // Service Lines are stored as such in the saleQuoteLine table, but displayed in a quote-item's "Lines"
            return new QuoteItemLine
            {
                // Common properties
                RowID = quoteLineDto.RecordId,
                RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                Description = quoteLineDto.Description,
                Type = quoteLineDto.Type.MapToQuoteLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[quoteLineDto.AccountId ?? 0],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId ?? 0)].TaxCodeLink,
                Job = quoteLineDto.JobUid == null
                    ? null
                    : new JobLink { Name = quoteLineDto.JobName, Number = quoteLineDto.JobNumber, UID = quoteLineDto.JobUid ?? Guid.Empty },

                // Item-type properties
                UnitCount = quoteLineDto.UnitCount,
                UnitOfMeasure = quoteLineDto.UnitOfMeasure,
                UnitPrice = isTaxInclusive ? quoteLineDto.UnitAmountInclusive ?? 0 : quoteLineDto.UnitAmount ?? 0,
                DiscountPercent = quoteLineDto.DiscountPercent ?? 0,
                ShipQuantity = new decimal(0, 0, 0, false, 6)
            };
        }

        /// <inheritdoc />
        protected override Expression<Func<ItemQuoteDto>> CombinedExpression()
        {
            // Combiner merges the base header projection with ItemQuotesExpression into one
            // expression that yields ItemQuoteDto.
            var combiner = new Combiner<ItemQuoteDto>(base.CombinedExpression(), ItemQuotesExpression());
            return combiner.CombinedExpression;
        }

        /// <inheritdoc />
        protected override IJoinOperand CombinedExpressionRelatedJoins(
            FactoryClasses.QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // A left join keeps quotes that have no shipping method, and their shipping columns
            // come back null.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod)
                .On(HelperClasses.ShippingMethodFields.RecordId == HelperClasses.SaleQuoteFields.ShippingMethodId);
        }

        /// <inheritdoc />
        protected override Expression<Func<ItemQuoteLineDto>> CombinedLinesExpression()
        {
            // Merges the base line projection with ServiceQuotesLinesExpression into one
            // ItemQuoteLineDto projection, in the same way CombinedExpression does for headers.
            var combiner = new Combiner<ItemQuoteLineDto>(base.CombinedLinesExpression(), ServiceQuotesLinesExpression());
            return combiner.CombinedExpression;
        }

        /// <inheritdoc />
        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(
            FactoryClasses.QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // Job and Item are left-joined so that lines without either are still returned. Their
            // UIDs then come back null, and the builders emit no JobLink or ItemLink.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job)
                .On(HelperClasses.JobFields.RecordId == HelperClasses.SaleQuoteLineFields.JobId)
                .LeftJoin(factory.Item)
                .On(HelperClasses.ItemFields.RecordId == HelperClasses.SaleQuoteLineFields.ItemId);
        }
    }
}
