/*
 * Turns service-layout purchase orders and their lines into PurchaseOrderService contract objects
 * on top of a multi-currency base helper. GetEntities first loads account and tax-code link
 * dictionaries into instance fields through its own adapter, then hands the fetch to the base.
 * MapEntity and MapLine read those fields, so mapping relies on GetEntities having filled them on
 * the same instance. The query is widened by merging base projections with service-specific ones
 * and adding left joins to shipping method and job, and FetchOrderLines groups the fetched lines
 * by parent order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using PurchaseOrderService = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseOrderService;
using PurchaseOrderServiceLine = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseOrderServiceLine;
using SD.LLBLGen.Pro.QuerySpec;
using static SD.LLBLGen.Pro.QuerySpec.JoinOperandExtensionMethods;
using static SD.LLBLGen.Pro.QuerySpec.IsNullPredicateProducers;
using static SD.LLBLGen.Pro.QuerySpec.Functions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseOrderServiceRepositoryQueryHelperEx : PurchaseOrderRepositoryQueryHelperMultiCurrencyBaseEx<PurchaseOrderService, PurchaseOrderServiceLine, PurchaseOrderServiceDto, PurchaseOrderServiceLineDto>
    {
        /// <summary>
        /// Lookup tables keyed by record id, refilled on every GetEntities call and read by
        /// MapLine.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public PurchaseOrderServiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override OrderLayoutType? PurchaseOrderType => OrderLayoutType.Service;

        protected override IEnumerable<PurchaseOrderService> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            // A short-lived adapter used only for the link tables; it is disposed before the base
            // runs its own fetch.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        /// <summary>
        /// Keeps orders whose layout value is Items or missing: a null value coalesces to Items and
        /// so matches, while any other stored value fails the comparison; the IsNull branch admits
        /// the same null rows again.
        /// </summary>
        protected override IPredicateExpression ApplyLayoutFilter() =>
            ((IPredicate)new PredicateExpression(new FieldCompareValuePredicate(
                Functions.Coalesce(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Items),
                null, ComparisonOperator.Equal, LayoutType.Items)))
            .Or(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).IsNull());

        /// <summary>
        /// Returns lines keyed by parent order id; orders with no lines get no entry, and each list
        /// keeps the order in which rows were fetched.
        /// </summary>
        protected override Dictionary<int, List<PurchaseOrderServiceLineDto>> FetchOrderLines(
            IPredicate filterPredicate, ApiAdapter adapter)
        {
            var lines = adapter.FetchQuery<PurchaseOrderServiceLineDto>(OrderLinesQuery(filterPredicate));
            return lines
                .GroupBy(l => l.ParentPurchaseOrderId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(PurchaseOrderService entity, PurchaseOrderServiceDto order,
            IList<PurchaseOrderServiceLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals,
            PurchaseOrderLineQueryDto freightLine)
        {
            base.MapEntity(entity, order, lines, subtotals, freightLine);

            entity.Comment = order.Comment;
            entity.OrderDeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;
            entity.ShippingMethod = order.ShippingMethod;
 
            // Left outer join: each line pairs with its subtotal by RecordId, or with null when
            // none matches, and the result is sorted by LineNumber; a line matching two subtotal
            // rows would appear twice.
            entity.Lines = (from line in lines
                join s in subtotals on line.RecordId equals s.RecordId into g
                from subtotal in g.DefaultIfEmpty()
                orderby line.LineNumber
                select MapLine(line, subtotal, entity.IsTaxInclusive, entity.ForeignCurrency != null)).ToArray();
        }

        private PurchaseOrderServiceLine MapLine(PurchaseOrderServiceLineDto orderLineDto, PurchaseOrderLineQueryDto subTotal, bool isTaxInclusive, bool isForeign = false)
        {
            // The dictionary indexers throw KeyNotFoundException for an unknown id; a null
            // AccountId is looked up as 0, and with no subtotal the tax code key falls back to the
            // 0 given to Maybe. Job stays null unless the left-joined job supplied a JobUid.
            var line = new PurchaseOrderServiceLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault(), 0)].TaxCodeLink,
                Job = orderLineDto.JobUid == null ? null : new JobLink { Name = orderLineDto.JobName, Number = orderLineDto.JobNumber, UID = orderLineDto.JobUid.GetValueOrDefault() }
            };
            // TotalForeign is set only when the order has a foreign currency; otherwise it keeps
            // its default.
            if (!isForeign)
                return line;

            line.TotalForeign = GetLineTotalForeign(subTotal, isTaxInclusive);
            return line;
        }

        protected override System.Linq.Expressions.Expression<Func<PurchaseOrderServiceDto>> CombinedExpression()
        {
            // Merges the base projection with the service one so a single query fills both common
            // and service fields.
            var combiner = new Combiner<PurchaseOrderServiceDto>(base.CombinedExpression(), ServiceOrdersExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // A left join, so orders without a shipping method are still returned.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod)
                .On(ShippingMethodFields.RecordId == PurchaseOrderFields.ShippingMethodId);
        }

        protected override System.Linq.Expressions.Expression<Func<PurchaseOrderServiceLineDto>>
            CombinedLinesExpression()
        {
            // The same merge for lines: base line fields plus service line fields in one
            // projection.
            var combiner = new Combiner<PurchaseOrderServiceLineDto>(base.CombinedLinesExpression(),
                ServiceOrdersLinesExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines with no job; their JobUid is then null and MapLine leaves
            // Job empty.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job)
                .On(JobFields.RecordId == PurchaseOrderLineFields.JobId);
        }
    }
}
