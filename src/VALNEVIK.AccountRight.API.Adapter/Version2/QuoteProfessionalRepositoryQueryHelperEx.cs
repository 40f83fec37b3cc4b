/*
 * Builds quote entities in the professional layout for a company file by specializing the shared
 * quote query helper. GetEntities first loads the account and tax-code lookups into fields and
 * then hands control to the base pipeline. That pipeline applies the layout filter, projections
 * and joins defined here, fetches lines grouped by parent quote, and calls MapEntity for each
 * quote. MapEntity and MapLine read those lookups, so they rely on GetEntities having filled them
 * earlier on the same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using static VALNEVIK.AccountRight.API.Adapter.Version2.Dto.AdapterLinkHelpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteProfessionalRepositoryQueryHelperEx :
        QuoteRepositoryQueryHelperBaseEx<QuoteProfessional, ProfessionalQuoteDto, ProfessionalQuoteLineDto>
    {
        #region Fields

            /// <summary>
            /// Keyed by account record id and replaced on every GetEntities call; MapLine uses id 0
            /// when a line has no account id.
            /// </summary>
            private Dictionary<Int32, AccountLink> _accountLinks;
            /// <summary>
            /// Keyed by tax code id; MapLine looks up key 0 when a line has no subtotal or its
            /// subtotal has no tax code id.
            /// </summary>
            private Dictionary<Int32, TaxCodeLinkAndType> _taxCodeLinks;

            public QuoteProfessionalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        #endregion

        #region Overriden

        protected override IEnumerable<QuoteProfessional> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // The lookups are loaded through their own adapter, which is disposed before the
                // base fetch opens its own.
                _accountLinks = GetAccountLinks(adapter);
                _taxCodeLinks = GetTaxCodeLinks(adapter);
            }
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        /// <summary>
        /// Coalesce treats a quote without a layout value as Item, so only quotes whose value is
        /// Professional match; a null value becomes Item and is excluded.
        /// </summary>
        protected override IPredicateExpression ApplyLayoutFilter()
        {
            return new PredicateExpression(
                new FieldCompareValuePredicate(
                    Functions.Coalesce(SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Item),
                    null, ComparisonOperator.Equal, LayoutType.Professional));
        }

        /// <summary>
        /// Lines are grouped by ParentSaleQuoteId, so a quote with no lines gets no key in the
        /// dictionary.
        /// </summary>
        protected override Dictionary<Int32, List<ProfessionalQuoteLineDto>> FetchQuoteLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            return adapter.FetchQuery<ProfessionalQuoteLineDto>(QuoteLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentSaleQuoteId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(QuoteProfessional entity, ProfessionalQuoteDto quote, IList<ProfessionalQuoteLineDto> lines, IList<SubTotalQueryDto> subtotals)
        {
            entity.Comment = quote.Comment;
            entity.DeliveryStatus = quote.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = quote.PromisedDate;

            // The group join acts as a left join, so a line without a matching subtotal still
            // maps, with a null subtotal passed to MapLine; output follows LineNumber order.
            var linesToMap = (from line in lines
                              join subtotal in subtotals on line.RecordId equals subtotal.RecordId into ps
                              from p in ps.DefaultIfEmpty()
                              orderby line.LineNumber
                              select MapLine(line, p, entity.IsTaxInclusive))
                .ToArray();

            entity.Lines = linesToMap;
            // Freight and its tax code are cleared on every professional quote rather than taken
            // from the query.
            entity.FreightTaxCode = null;
            entity.Freight = null;
        }
            
        /// <summary>
        /// Total comes from the subtotal row through GetLineTotal using the quote's tax-inclusive
        /// flag; a Job link is built only when JobUid has a value.
        /// </summary>
        private QuoteProfessionalLine MapLine(ProfessionalQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, Boolean isTaxInclusive)
        {
            return new QuoteProfessionalLine
            {
                RowID = quoteLineDto.RecordId,
                RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                Description = quoteLineDto.Description,
                Type = quoteLineDto.Type.MapToQuoteLineType(),
                Date = quoteLineDto.Date,
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[quoteLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal?.TaxCodeId.GetValueOrDefault() ?? 0].TaxCodeLink,
                Job = quoteLineDto.JobUid.HasValue
                    ? new JobLink
                    {
                        Name = quoteLineDto.JobName,
                        Number = quoteLineDto.JobNumber,
                        UID = quoteLineDto.JobUid.GetValueOrDefault()
                    }
                    : null
            };
        }

        protected override Expression<Func<ProfessionalQuoteDto>> CombinedExpression()
        {
            // Merges the base quote projection with the professional-specific one into a single
            // projection expression.
            var combiner = new Combiner<ProfessionalQuoteDto>(base.CombinedExpression(), ProfessionalQuotesExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand);
        }

        protected override Expression<Func<ProfessionalQuoteLineDto>> CombinedLinesExpression()
        {
            // Same merging as for the header, applied to the line projection.
            var combiner = new Combiner<ProfessionalQuoteLineDto>(
                base.CombinedLinesExpression(),
                ProfessionalQuotesLinesExpression()
            );

            return combiner.CombinedExpression;
        }
            
        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines that have no job, leaving the job columns null so that
            // MapLine leaves Job null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(JobFields.RecordId == SaleQuoteLineFields.JobId);
        }
        #endregion
    }
}
