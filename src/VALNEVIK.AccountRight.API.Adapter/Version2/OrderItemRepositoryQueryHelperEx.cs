/*
 * Reads item-layout sale orders and maps them onto the API's OrderItem contract. Before the base
 * fetch runs, GetEntities loads the tax code links. MapLine later reads those links to resolve
 * each line's tax code. The query is narrowed by a layout filter and widened by extra projections
 * and left joins: shipping method on the header, and job, item and location on the lines. Each
 * hook extends the base query helper's version rather than replacing it.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderItemRepositoryQueryHelperEx : OrderRepositoryQueryHelperMultiCurrencyBaseEx<OrderItem,OrderItemLine,ItemOrderDto,ItemOrderLineDto>
    {
        /// <summary>
        /// Tax code links keyed by tax code id, refreshed on each GetEntities call and read by
        /// MapLine.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public OrderItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IEnumerable<OrderItem> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Loaded before the base fetch because MapLine indexes this dictionary while
                // entities are mapped; the adapter is disposed once the links are read.
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        /// <summary>
        /// Selects only item-layout orders. An order with no layout value is coalesced to Service,
        /// so it fails the comparison with Item and is excluded.
        /// </summary>
        protected override IPredicateExpression ApplyLayoutFilter()
        {
            return new PredicateExpression
            {
                new FieldCompareValuePredicate(Functions.Coalesce(VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), Huxley.API.Enums.LayoutType.Service), null, ComparisonOperator.Equal, Huxley.API.Enums.LayoutType.Item)
            };
        }

        protected override Dictionary<int, List<ItemOrderLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Groups fetched lines by their parent order id, so an order with no lines gets no key
            // in the dictionary.
            return adapter.FetchQuery<ItemOrderLineDto>(OrderLinesQuery(filterPredicate)).GroupBy(l => l.ParentSaleOrderId).ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(OrderItem entity, ItemOrderDto order, IList<ItemOrderLineDto> lines, IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine, System.DateTime currentRegionTime)
        {
            // The base mapping runs first, and these header fields are then filled from the
            // item-specific projection.
            base.MapEntity(entity, order, lines, subtotals, freightLine, currentRegionTime);

            entity.Comment = order.Comment;
            entity.DeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;
            entity.ShipToAddress = order.ShipToAddress;
            entity.ShippingMethod = order.ShippingMethod;
        }

        protected override OrderItemLine MapLine(ItemOrderLineDto orderLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive, bool isForeignCurrencyOrder)
        {
            var item = new OrderItemLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                DiscountPercent = orderLineDto.DiscountPercent ?? 0,
                ShipQuantity = orderLineDto.ShipQuantity ?? 0,
                UnitPrice = !isTaxInclusive ? (orderLineDto.UnitAmount ?? 0) : (orderLineDto.UnitAmountInclusive ?? 0),
                UnitPriceForeign = !isForeignCurrencyOrder ? (decimal?)null : (!isTaxInclusive ? (orderLineDto.UnitAmountForeign ?? 0) : (orderLineDto.UnitAmountInclusiveForeign ?? 0)),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                TotalForeign = !isForeignCurrencyOrder ? (decimal?)null : GetLineTotalForeign(subTotal, isTaxInclusive),
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId ?? 0, 0)].TaxCodeLink,
                Job = orderLineDto.JobUid == null?null:new JobLink
                {
                    Name = orderLineDto.JobName,
                    Number = orderLineDto.JobNumber,
                    UID= (System.Guid)orderLineDto.JobUid
                },
                Item = orderLineDto.ItemUid == null ? null : new ItemLink
                {
                    Name = orderLineDto.ItemName,
                    Number = orderLineDto.ItemNumber,
                    UID = (System.Guid)orderLineDto.ItemUid
                },
                Location = orderLineDto.LocationUid == null ? null : new LocationLink
                {
                    Name = orderLineDto.LocationName,
                    Identifier = orderLineDto.LocationIdentifier,
                    UID = (System.Guid)orderLineDto.LocationUid
                },
            };

            return item;
        }

        protected override System.Linq.Expressions.Expression<System.Func<ItemOrderDto>> CombinedExpression()
        {
            // Merges the base order projection with the item-specific fields such as comment and
            // shipping method into one expression.
            var combiner = new Helpers.Combiner<ItemOrderDto>(
                base.CombinedExpression(),
                ItemOrdersExpression()
                );
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps orders that have no shipping method in the results.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod).On(VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.ShippingMethodFields.RecordId == VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderFields.ShippingMethodId);
        }

        protected override System.Linq.Expressions.Expression<System.Func<ItemOrderLineDto>> CombinedLinesExpression()
        {
            // Merges the base line projection with the expression from
            // ServiceOrdersLinesExpression.
            var combiner = new Helpers.Combiner<ItemOrderLineDto>(
                base.CombinedLinesExpression(),
                ServiceOrdersLinesExpression()
                );
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Left joins keep lines without a job, item or location. Those columns then come back
            // null, and MapLine leaves the matching links null.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.JobFields.RecordId == VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderLineFields.JobId)
                .LeftJoin(factory.Item).On(VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.ItemFields.RecordId == VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderLineFields.ItemId)
                .LeftJoin(factory.Location).On(VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.LocationFields.RecordId == VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.SaleOrderLineFields.LocationId);
        }
    }
}
