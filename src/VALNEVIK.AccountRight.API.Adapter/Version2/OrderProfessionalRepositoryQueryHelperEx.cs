/*
 * Reads professional-layout sale orders and maps them into OrderProfessional contract entities,
 * building on the shared order query helper base. GetEntities first loads the account and tax code
 * lookup dictionaries through a short-lived adapter, then hands off to the base fetch. MapLine
 * reads those dictionaries, so they must be filled before any mapping runs. Lines are fetched
 * separately, grouped by parent order, and left-joined to subtotals in MapEntity. The projection
 * and join overrides extend the base query with professional-only columns and a Job join.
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
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderProfessionalRepositoryQueryHelperEx : OrderRepositoryQueryHelperBaseEx<OrderProfessional, ProfessionalOrderDto,
        ProfessionalOrderLineDto>
    {
        public OrderProfessionalRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IEnumerable<OrderProfessional> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            // This adapter is disposed before the base fetch starts, so the dictionaries are read
            // in full here rather than lazily.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // Coalesce treats an order with no layout property value as Service, so such orders
            // fail the test; only a stored value equal to Professional passes.
            return new PredicateExpression(new FieldCompareValuePredicate(
                Functions.Coalesce(SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Service),
                null, ComparisonOperator.Equal, LayoutType.Professional));
        }

        protected override Dictionary<int, List<ProfessionalOrderLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Orders with no lines get no dictionary key, so callers must handle a missing entry.
            return adapter.FetchQuery(OrderLinesQuery(filterPredicate))
                .GroupBy(l => l.ParentSaleOrderId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(OrderProfessional entity, ProfessionalOrderDto order, IList<ProfessionalOrderLineDto> lines,
            IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine, DateTime currentRegionTime)
        {
            entity.Comment = order.Comment;
            entity.DeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;
            // This is a left join: a line with no matching subtotal gets a null p, which MapLine
            // must tolerate. Lines are sorted by LineNumber whatever order the query returned them
            // in.
            entity.Lines = (from line in lines
                            join subtotal in subtotals on line.RecordId equals subtotal.RecordId into ps
                            from p in ps.DefaultIfEmpty()
                            orderby line.LineNumber
                            select MapLine(line, p, entity.IsTaxInclusive)).ToArray();
            // Freight and its tax code are set to null on every professional order.
            entity.FreightTaxCode = null;
            entity.Freight = null;
        }

        /// <summary>
        /// An AccountId of null is looked up as key 0. The dictionary indexer throws
        /// KeyNotFoundException for any key not loaded in GetEntities, including 0 if it is absent.
        /// </summary>
        private OrderProfessionalLine MapLine(ProfessionalOrderLineDto orderLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive)
        {
            return new OrderProfessionalLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Date = orderLineDto.Date,
                Total = GetLineTotal(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault(), 0)].TaxCodeLink,
                Job = orderLineDto.JobUid == null? null : new JobLink
                {
                    Name = orderLineDto.JobName,
                    Number = orderLineDto.JobNumber,
                    UID = orderLineDto.JobUid.GetValueOrDefault()
                },
            };
        }

        protected override System.Linq.Expressions.Expression<Func<ProfessionalOrderDto>> CombinedExpression()
        {
            // Merges the base order projection with the professional-only projection into one
            // expression, so the extra DTO fields are filled by the same query.
            var emptyOrder = new Combiner<ProfessionalOrderDto>(base.CombinedExpression(), ProfessionalOrdersExpression());
            return emptyOrder.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand);
        }

        protected override System.Linq.Expressions.Expression<Func<ProfessionalOrderLineDto>> CombinedLinesExpression()
        {
            var emptyOrderLine = new Combiner<ProfessionalOrderLineDto>(base.CombinedLinesExpression(), ProfessionalOrdersLinesExpression());
            return emptyOrderLine.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines with no job; their Job columns come back null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(JobFields.RecordId == SaleOrderLineFields.JobId);
        }

        /// <summary>
        /// These fields are overwritten on every GetEntities call and shared by all later MapLine
        /// calls on this instance.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;
    }
}
