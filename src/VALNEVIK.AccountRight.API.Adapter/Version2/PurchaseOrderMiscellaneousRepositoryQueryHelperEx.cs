/*
 * Reads miscellaneous-layout purchase orders and their lines into API contract objects.
 * GetEntities first loads account links and tax-code links into instance fields, then runs the
 * base query, whose line mapping looks lines up in those fields. The layout filter keeps orders
 * marked Miscellaneous and orders with no layout value. Fetched lines are grouped by parent order
 * id, left-joined to their subtotal rows and ordered by line number. The order and line
 * projections merge the base projections with this layout's own, and left joins bring in the
 * shipping method and the job.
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
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseOrderMiscellaneousRepositoryQueryHelperEx :
        PurchaseOrderRepositoryQueryHelperBaseEx<
            PurchaseOrderMiscellaneous, PurchaseOrderMiscellaneousDto, PurchaseOrderMiscellaneousLineDto>
    {
        /// <summary>
        /// Filled by GetEntities and keyed by account record id; MapLine relies on it being loaded
        /// before lines are mapped.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        /// <summary>
        /// Keyed by tax code record id, filled together with the account links.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public PurchaseOrderMiscellaneousRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter) { }

        protected override OrderLayoutType? PurchaseOrderType
        {
            get { return OrderLayoutType.Miscellaneous; }
        }

        protected override IEnumerable<PurchaseOrderMiscellaneous> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The adapter is disposed once both lookups are loaded, before the base query opens
            // its own.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = adapter.GetAccountLinks();
                _taxCodeLinks = adapter.GetTaxCodeLinks();
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // Coalesce treats a missing layout value as Product, so the equality alone matches
            // only Miscellaneous; the OR IsNull branch then also admits orders with no layout
            // value. Example: ValueInt null gives Product, which fails the compare, but IsNull is
            // true, so the order is included.
            return new PredicateExpression(
                       new FieldCompareValuePredicate(
                           Functions.Coalesce(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Product),
                           null, ComparisonOperator.Equal, LayoutType.Miscellaneous))
                   .Or(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).IsNull());
        }

        protected override Dictionary<int, List<PurchaseOrderMiscellaneousLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Gives each order id its list of line DTOs; an order with no lines has no key.
            return adapter.FetchQuery(OrderLinesQuery(filterPredicate)).GroupBy(l => l.ParentPurchaseOrderId).ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(PurchaseOrderMiscellaneous entity, PurchaseOrderMiscellaneousDto order, IList<PurchaseOrderMiscellaneousLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals, PurchaseOrderLineQueryDto freightLine)
        {
            // A group join followed by DefaultIfEmpty makes a left outer join, so a line with no
            // matching subtotal row still appears with a null subtotal.
            entity.Lines = (from line in lines
                            join subtotal in subtotals on line.RecordId equals subtotal.RecordId into ps
                            from p in ps.DefaultIfEmpty()
                            orderby line.LineNumber
                            select MapLine(line, p, entity.IsTaxInclusive)).ToArray();
        }

        private PurchaseOrderMiscellaneousLine MapLine(
            PurchaseOrderMiscellaneousLineDto orderLineDto,
            PurchaseOrderLineQueryDto subTotal,
            bool isTaxInclusive)
        {
            // A null AccountId looks up key 0, and a missing subtotal or null TaxCodeId looks up
            // tax key 0, so those keys must exist in the loaded links.
            return new PurchaseOrderMiscellaneousLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault())].TaxCodeLink,
                Job = orderLineDto.JobUid.HasValue ? new JobLink
                {
                    Name = orderLineDto.JobName, Number = orderLineDto.JobNumber,
                    UID = orderLineDto.JobUid.GetValueOrDefault()
                } : null
            };
        }

        protected override Expression<Func<PurchaseOrderMiscellaneousDto>> CombinedExpression()
        {
            // Merges the base order projection with this layout's projection, which assigns no
            // members.
            var combiner = new Combiner<PurchaseOrderMiscellaneousDto>(base.CombinedExpression(), ServiceOrdersExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps orders that have no shipping method.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand).LeftJoin(factory.ShippingMethod).On(ShippingMethodFields.RecordId == PurchaseOrderFields.ShippingMethodId);
        }

        private static Expression<Func<PurchaseOrderMiscellaneousDto>> ServiceOrdersExpression()
        {
            return () => new PurchaseOrderMiscellaneousDto { };
        }

        protected override Expression<Func<PurchaseOrderMiscellaneousLineDto>> CombinedLinesExpression()
        {
            // Merges the base line projection with this layout's line projection.
            var combiner = new Combiner<PurchaseOrderMiscellaneousLineDto>(base.CombinedLinesExpression(), ServiceOrdersLinesExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines with no job; the job columns then stay null, so MapLine sets
            // no Job.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand).LeftJoin(factory.Job).On(JobFields.RecordId == PurchaseOrderLineFields.JobId);
        }
    }
}
