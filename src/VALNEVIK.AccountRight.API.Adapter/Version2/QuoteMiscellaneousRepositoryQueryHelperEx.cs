/*
 * Reads sale quotes with the Miscellaneous layout from a company file and maps them to
 * QuoteMiscellaneous entities. GetEntities first loads the account and tax code link tables into
 * fields, then calls the base fetch. The overrides here give the base query helper its layout
 * filter, its merged projections and joins, and its per-quote grouping of lines, along with
 * MapEntity and MapLine for the mapping. MapLine reads the link fields, so it gives correct
 * results only after GetEntities has filled them for the same company file.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using Core.Utilities.Extensions;
    using Common;
    using Dto;

    using Huxley.API.Enums;
    using Huxley.Domain.LLBLGen.HelperClasses;
    using Huxley.Domain.LLBLGen.FactoryClasses;

    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using SD.LLBLGen.Pro.QuerySpec.Adapter;

    using static SD.LLBLGen.Pro.QuerySpec.Functions;
    using System.Linq.Expressions;

    internal partial class QuoteMiscellaneousRepositoryQueryHelperEx :
        QuoteRepositoryQueryHelperBaseEx<QuoteMiscellaneous, MiscellaneousQuoteDto, MiscellaneousQuoteLineDto>
    {
        /// <summary>
        /// Account links keyed by account id and replaced on each GetEntities call. MapLine indexes
        /// this with a line's AccountId, or with 0 when AccountId is null.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;

        /// <summary>
        /// Tax code links keyed by tax code id and replaced together with the account links.
        /// MapLine indexes this with the subtotal's tax code id, falling back to 0.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public QuoteMiscellaneousRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) 
            : base(requestLogWriter)
        {
        }

        protected override IEnumerable<QuoteMiscellaneous> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The link tables are read through a short-lived adapter that is disposed before
                // the base fetch runs. They must be loaded first because line mapping looks up
                // entries in them.
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // Quotes with no layout value are coalesced to Service. Only quotes whose layout is
            // explicitly Miscellaneous pass this filter.
            return new PredicateExpression(
                new FieldCompareValuePredicate(
                    Coalesce(
                        SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout),
                        LayoutType.Service),
                    null,
                    ComparisonOperator.Equal,
                    LayoutType.Miscellaneous));
        }

        protected override Dictionary<int, List<MiscellaneousQuoteLineDto>> FetchQuoteLines(
            IPredicate filterPredicate,
            ApiAdapter adapter)
        {
            // Lines are grouped by parent quote id, so a quote with no lines has no key in the
            // result.
            return adapter
                .FetchQuery(QuoteLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentSaleQuoteId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(
            QuoteMiscellaneous entity, 
            MiscellaneousQuoteDto quote, 
            IList<MiscellaneousQuoteLineDto> lines,
            IList<SubTotalQueryDto> subtotals)
        {
            entity.Comment = quote.Comment;
            entity.DeliveryStatus = Extensions.MapToDocumentAction(quote.DeliveryIntention);
            entity.PromisedDate = quote.PromisedDate;

            // The group join with DefaultIfEmpty is a left join that pairs each line with its
            // subtotal by RecordId. A line without a subtotal gets null, which MapLine passes on
            // and turns into tax code key 0. Lines are emitted in LineNumber order.
            entity.Lines =
                (from line in lines
                    join subTotal in subtotals on
                    line.RecordId equals subTotal.RecordId into pairings
                    from p in pairings.DefaultIfEmpty()
                    orderby line.LineNumber
                    select MapLine(line, p, entity.IsTaxInclusive))
                .ToArray();

            // Freight and its tax code are set to null on every mapped miscellaneous quote.
            entity.FreightTaxCode = null;
            entity.Freight = null;
        }

        /// <summary>
        /// Builds one entity line. A null AccountId becomes key 0, and a missing subtotal or null
        /// tax code id also becomes key 0. The link tables therefore need a key 0 for such lines,
        /// or the dictionary indexer throws KeyNotFoundException. A job link is created only when
        /// JobUid has a value.
        /// </summary>
        private QuoteMiscellaneousLine MapLine(
            MiscellaneousQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal,
            bool isTaxInclusive)
        {
            return new QuoteMiscellaneousLine
            {
                RowID = quoteLineDto.RecordId,
                RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                Description = quoteLineDto.Description,
                Type = Extensions.MapToQuoteLineType(quoteLineDto.Type),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[quoteLineDto.AccountId.GetValueOrDefault()],
                TaxCode = 
                    _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId ?? 0, 0)].TaxCodeLink,
                Job = quoteLineDto.JobUid == null
                    ? null
                    : new JobLink
                    {
                        Name = quoteLineDto.JobName,
                        Number = quoteLineDto.JobNumber,
                        UID = (Guid)quoteLineDto.JobUid
                    }
            };
        }

        protected override Expression<Func<MiscellaneousQuoteDto>> CombinedExpression()
        {
            // Merges the base quote projection with the miscellaneous-specific one into a single
            // expression.
            var combiner = new Helpers.Combiner<MiscellaneousQuoteDto>(
                base.CombinedExpression(),
                MiscellaneousQuotesExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // The quote-level projection needs no joins beyond the base ones.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand);
        }

        protected override Expression<Func<MiscellaneousQuoteLineDto>> CombinedLinesExpression()
        {
            // Merges the base line projection with the miscellaneous-specific line projection.
            var combiner = new Helpers.Combiner<MiscellaneousQuoteLineDto>(
                base.CombinedLinesExpression(),
                MiscellaneousQuotesLinesExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Job is left-joined so that lines with no job are still returned. Their job fields
            // come back null, and MapLine then sets Job to null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(JobFields.RecordId == SaleQuoteLineFields.JobId);
        }
    }
}
