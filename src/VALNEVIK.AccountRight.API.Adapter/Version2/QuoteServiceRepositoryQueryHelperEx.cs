/*
 * Reads service-layout sale quotes by extending a shared quote query helper with shipping,
 * comment, delivery and job data. GetEntities loads account and tax code lookups into instance
 * fields before calling the base, and MapLine reads those fields, so mapping depends on
 * GetEntities having run on the same instance. The projection and join overrides add shipping
 * method columns to the header query and job columns to the line query. The two DTO classes carry
 * these extra columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using DocumentAction = VALNEVIK.Huxley.API.Enums.DocumentAction;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteServiceRepositoryQueryHelperEx : QuoteRepositoryQueryHelperBaseEx<QuoteService, ServiceQuoteDto, ServiceQuoteLineDto>
    {
        /// <summary>
        /// Keyed by account record id and replaced on every GetEntities call, so it holds only the
        /// company file most recently queried.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public QuoteServiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }
        
        protected override IEnumerable<QuoteService> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // This adapter is disposed once the lookups are loaded; the base call receives the
            // company file, not this adapter.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        /// <summary>
        /// Coalesce treats a quote with no layout value as Service, so quotes missing that property
        /// still pass this filter.
        /// </summary>
        protected override IPredicateExpression ApplyLayoutFilter()
        {
            //Only show Service Quotes
            return new PredicateExpression(SaleQuotePropertyFields.ValueInt.SetObjectAlias(AliasLayout).Coalesce(LayoutType.Service) == LayoutType.Service);
        }

        protected override Dictionary<int, List<ServiceQuoteLineDto>> FetchQuoteLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Lines are grouped by parent quote id, so a quote without lines has no key in the
            // result.
            return adapter.FetchQuery<ServiceQuoteLineDto>(QuoteLinesQuery(filterPredicate))
                    .GroupBy(l => l.ParentSaleQuoteId)
                    .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(QuoteService entity, ServiceQuoteDto quote, IList<ServiceQuoteLineDto> lines,
            IList<SubTotalQueryDto> subtotals)
        {
            entity.Comment = quote.Comment;
            entity.DeliveryStatus = quote.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = quote.PromisedDate;
            entity.ShipToAddress = quote.ShipToAddress;
            entity.ShippingMethod = quote.ShippingMethod;

            // GroupJoin with DefaultIfEmpty is a left outer join: each line is kept even without a
            // subtotal row, and then it is mapped with a null subtotal. A line matching two
            // subtotal rows would appear twice. Lines are ordered by LineNumber before mapping.
            entity.Lines = lines
                .GroupJoin(subtotals, line => line.RecordId, subtotal => subtotal.RecordId, (line, ps) => new { line, ps })
                .SelectMany(a => a.ps.DefaultIfEmpty(), 
                    (a, p) => new { a, p }
                    )
                .OrderBy(a => a.a.line.LineNumber)
                .Select(a => MapLine(a.a.line, a.p, entity.IsTaxInclusive))
                .ToArray();
        }

        /// <summary>
        /// Maps one line using the lookup dictionaries filled by GetEntities; the indexers throw
        /// KeyNotFoundException when an id is absent from them.
        /// </summary>
        private QuoteServiceLine MapLine(ServiceQuoteLineDto quoteLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            var quoteLine = new QuoteServiceLine
            {
                RowID = quoteLineDto.RecordId,
                RowVersion = quoteLineDto.ChangeCtr.ToLong(),
                Description = quoteLineDto.Description,
                Type = quoteLineDto.Type.MapToQuoteLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[quoteLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault(), 0)].TaxCodeLink,
                Job = quoteLineDto.JobUid != null ? new JobLink { Name = quoteLineDto.JobName,  Number = quoteLineDto.JobNumber, UID = quoteLineDto.JobUid.GetValueOrDefault()} : null,
                UnitCount = quoteLineDto.UnitCount,
                UnitOfMeasure = quoteLineDto.UnitOfMeasure,
                UnitPrice = isTaxInclusive ? quoteLineDto.UnitPriceInclusive : quoteLineDto.UnitPrice,
                DiscountPercent = quoteLineDto.DiscountPercent
            };

            return quoteLine;
        }

        protected override Expression<Func<ServiceQuoteDto>> CombinedExpression()
        {
            // Merges the base header projection with the service-specific one into a single
            // projection expression.
            var combined = new Combiner<ServiceQuoteDto>(base.CombinedExpression(), ServiceQuotesExpression());
            return combined.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps quotes that have no shipping method, and their shipping method
            // value is then empty.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                       .LeftJoin(factory.ShippingMethod)
                       .On(ShippingMethodFields.RecordId == SaleQuoteFields.ShippingMethodId);
        }
        protected override Expression<Func<ServiceQuoteLineDto>> CombinedLinesExpression()
        {
            var combined = new Combiner<ServiceQuoteLineDto>(base.CombinedLinesExpression(), ServiceQuotesLinesExpression());
            return combined.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines that have no job, so JobUid is null and MapLine sets Job to
            // null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                       .LeftJoin(factory.Job)
                       .On(JobFields.RecordId == SaleQuoteLineFields.JobId);
        }
    }

    /// <summary>
    /// Header row projected by the combined expression, adding the service-layout fields that
    /// MapEntity copies onto the entity.
    /// </summary>
    public class ServiceQuoteDto : QuoteDto
    {
        public string ShipToAddress
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        public string ShippingMethod
        {
            get;
            set;
        }

        public DateTime? PromisedDate
        {
            get;
            set;
        }

        public DocumentAction DeliveryIntention
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Line row projected by the combined lines expression; the job fields come from the
    /// left-joined Job table.
    /// </summary>
    public class ServiceQuoteLineDto : QuoteLineDto
    {
        public int? AccountId { get; set; }
        /// <summary>
        /// A null value means the line has no job, and MapLine then leaves Job null and ignores
        /// JobName and JobNumber.
        /// </summary>
        public Guid?  JobUid { get; set; }
        public String JobName { get; set; }
        public string JobNumber { get; set; }

    }
}
