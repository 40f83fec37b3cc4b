/*
 * Reads time-billing sale quotes and their lines from a company file and maps them onto
 * QuoteTimeBilling entities, building on a shared quote query base. GetEntities first loads the
 * tax code links into a field, then hands over to the base. The overrides supply the query pieces:
 * a layout filter that narrows quotes, merged projections and left joins for headers and lines,
 * and grouping of lines by parent quote. MapEntity and MapLine then build the result. MapLine
 * reads the tax code links field, so it relies on GetEntities having filled it first.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
    using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
    using VALNEVIK.AccountRight.API.Core.Utilities;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
    using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;

    internal partial class QuoteTimeBillingRepositoryQueryHelperEx : QuoteRepositoryQueryHelperBaseEx<QuoteTimeBilling, TimeBillingQuoteDto, TimeBillingQuoteLineDto>
    {
        /// <summary>
        /// Maps each tax code id to its link and type. It is refilled on each GetEntities call and
        /// read by MapLine, so it is state shared between calls on this instance.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public QuoteTimeBillingRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter) { }

        protected override IEnumerable<QuoteTimeBilling> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // This adapter is used only long enough to read the tax code links.
            using (var adapter = new Common.ApiAdapter(apiCompanyFile))
            {
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // If the layout property is missing, it coalesces to LayoutType.None and the quote is
            // excluded, as is any layout other than TimeBilling.
            return
                new PredicateExpression()
                {
                    SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout).Coalesce(LayoutType.None) == LayoutType.TimeBilling
                };
        }

        protected override Dictionary<int, List<TimeBillingQuoteLineDto>> FetchQuoteLines(IPredicate filterPredicate, Common.ApiAdapter adapter)
        {
            // Lines are grouped by ParentSaleQuoteId, so a quote with no lines gets no key in the
            // result.
            return adapter
                .FetchQuery<TimeBillingQuoteLineDto>(QuoteLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentSaleQuoteId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(QuoteTimeBilling entity, TimeBillingQuoteDto quote, IList<TimeBillingQuoteLineDto> lines, IList<SubTotalQueryDto> subtotals)
        {
            entity.Comment = quote.Comment;
            entity.DeliveryStatus = quote.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = quote.PromisedDate;
            entity.ShipToAddress = quote.ShipToAddress;
            entity.ShippingMethod = quote.ShippingMethod;

            // Left outer join of lines to subtotals on RecordId: a line with no subtotal is kept
            // with a null subtotal, and a line matching two subtotals appears twice. Rows are then
            // ordered by LineNumber, so lines numbered 3, 1, 2 come out as 1, 2, 3.
            entity.Lines =
                lines
                    .GroupJoin(subtotals, line => line.RecordId, subtotal => subtotal.RecordId, (line, ps) => new { line, ps })
                    .SelectMany(joined => joined.ps.DefaultIfEmpty(), (joined, p) => new { joined, p })
                    .OrderBy(row => row.joined.line.LineNumber)
                    .Select(row => this.MapLine(row.joined.line, row.p, entity.IsTaxInclusive))
                    .ToArray();
        }

        /// <summary>
        /// The tax inclusive flag chooses whether UnitAmountInclusive or UnitAmount becomes Rate,
        /// and a null amount becomes 0. The dictionary indexer throws KeyNotFoundException if the
        /// line's tax code id is not among the links loaded in GetEntities.
        /// </summary>
        private QuoteTimeBillingLine MapLine(TimeBillingQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            // Job, Item and Activity come from left joins, so a null UID means no related row and
            // the link stays null. ShipQuantity feeds Units when an item is set and Hours when an
            // activity is set. With quantity 3, an item-only line gets Units 3 and Hours null, and
            // a line with both set gets 3 in each.
            var line =
                new QuoteTimeBillingLine
                {
                    RowID = quoteLineDto.RecordId,
                    RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                    Description = quoteLineDto.Description,
                    Type = quoteLineDto.Type.MapToQuoteLineType(),
                    Date = quoteLineDto.Date,
                    Rate = isTaxInclusive ? quoteLineDto.UnitAmountInclusive.GetValueOrDefault() : quoteLineDto.UnitAmount.GetValueOrDefault(),
                    Total = GetLineTotal(subTotal, isTaxInclusive),
                    TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault())].TaxCodeLink,
                    Job = quoteLineDto.JobUid == null ? null : new JobLink { Name = quoteLineDto.JobName, Number = quoteLineDto.JobNumber, UID = quoteLineDto.JobUid.GetValueOrDefault() },
                    Item = quoteLineDto.ItemUid == null ? null : new ItemLink { Name = quoteLineDto.ItemName, Number = quoteLineDto.ItemNumber, UID = quoteLineDto.ItemUid.GetValueOrDefault() },
                    Units = quoteLineDto.ItemUid == null ? (decimal?)null : quoteLineDto.ShipQuantity,
                    Activity = quoteLineDto.ActivityUid == null ? null : new ActivityLink { Name = quoteLineDto.ActivityName, UID = quoteLineDto.ActivityUid.GetValueOrDefault() },
                    Hours = quoteLineDto.ActivityUid == null ? (decimal?)null : quoteLineDto.ShipQuantity
                };

            return line;
        }

        /// <summary>
        /// Merges the base quote projection with the time-billing header projection into one
        /// expression.
        /// </summary>
        protected override Expression<Func<TimeBillingQuoteDto>> CombinedExpression()
        {
            return new Combiner<TimeBillingQuoteDto>(base.CombinedExpression(), TimeBillingQuotesExpression()).CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps quotes that have no shipping method; their shipping method fields
            // come back null.
            return
                base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                    .LeftJoin(factory.ShippingMethod).On(ShippingMethodFields.RecordId == SaleQuoteFields.ShippingMethodId);
        }

        protected override Expression<Func<TimeBillingQuoteLineDto>> CombinedLinesExpression()
        {
            // Merges the base line projection with the extra line fields this quote type needs.
            return new Combiner<TimeBillingQuoteLineDto>(base.CombinedLinesExpression(), ServiceQuotesLinesExpression()).CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Left joins keep lines that have no job, item or activity; those columns come back
            // null, which MapLine checks through the UID fields.
            return
                base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                    .LeftJoin(factory.Job).On(JobFields.RecordId == SaleQuoteLineFields.JobId)
                    .LeftJoin(factory.Item).On(ItemFields.RecordId == SaleQuoteLineFields.ItemId)
                    .LeftJoin(factory.Activity).On(ActivityFields.RecordId == SaleQuoteLineFields.ActivityId);
        }
    }
}
