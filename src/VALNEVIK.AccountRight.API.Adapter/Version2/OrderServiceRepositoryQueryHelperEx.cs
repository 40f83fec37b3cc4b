/*
 * Reads service orders for the API by fetching sale orders with the Automatic layout, plus their
 * lines grouped by parent order, and mapping the DTOs into OrderService contracts. GetEntities
 * first loads account and tax code link dictionaries, because MapLine looks up each line's account
 * and tax code in them by record id. The Combined* overrides add service-specific columns to the
 * base projections, with a shipping method join on orders and a job join on lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using VALNEVIK.AccountRight.API.Adapter.Common;
using DocumentAction = VALNEVIK.Huxley.API.Enums.DocumentAction;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    partial class OrderServiceRepositoryQueryHelperEx : OrderRepositoryQueryHelperMultiCurrencyBaseEx<OrderService, OrderServiceLine, ServiceOrderDto, ServiceOrderLineDto>
    {
        /// <summary>
        /// Keyed by record id and reloaded on each GetEntities call before any line is mapped.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;
       
        public OrderServiceRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        protected override IEnumerable<OrderService> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                // Loaded before base.GetEntities so they are filled by the time the base mapping
                // calls MapLine.
                _accountLinks = adapter.GetAccountLinks();
                _taxCodeLinks = adapter.GetTaxCodeLinks();
            }
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // A missing layout value is coalesced to Automatic, so orders with no stored layout
            // match alongside those stored as Automatic.
            return new PredicateExpression(new FieldCompareValuePredicate(
                Functions.Coalesce(SaleOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), LayoutType.Automatic),
                null, ComparisonOperator.Equal, LayoutType.Automatic));
        }

        protected override Dictionary<int, List<ServiceOrderLineDto>> FetchOrderLines(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Line rows are grouped by parent order id; an order with no lines gets no key.
            return adapter.FetchQuery<ServiceOrderLineDto>(OrderLinesQuery(filterPredicate)).GroupBy(l => l.ParentSaleOrderId).ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override void MapEntity(OrderService entity, ServiceOrderDto order, IList<ServiceOrderLineDto> lines, IList<SubTotalQueryDto> subtotals, SubTotalQueryDto freightLine, DateTime currentRegionTime)
        {
            base.MapEntity(entity, order, lines, subtotals, freightLine, currentRegionTime);

            entity.Comment = order.Comment;
            entity.DeliveryStatus = order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;
            entity.ShipToAddress = order.ShipToAddress;
            entity.ShippingMethod = order.ShippingMethod;
        }

        /// <summary>
        /// Totals come from the line's subtotal row, and TotalForeign stays null unless the order
        /// is in a foreign currency.
        /// </summary>
        protected override OrderServiceLine MapLine(ServiceOrderLineDto orderLineDto, SubTotalQueryDto subTotal, bool isTaxInclusive, bool isForeignCurrencyOrder)
        {
            // A line with no account id is looked up under key 0, and a missing subtotal uses tax
            // code id 0, so either dictionary needs a 0 entry in those cases or the indexer throws
            // KeyNotFoundException.
            var orderLine = new OrderServiceLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                Total = GetLineTotal(subTotal, isTaxInclusive),
                TotalForeign = !isForeignCurrencyOrder ? (decimal?)null : GetLineTotalForeign(subTotal, isTaxInclusive),
                Account = _accountLinks[orderLineDto.AccountId.GetValueOrDefault()],
                TaxCode = _taxCodeLinks[subTotal.Maybe(t => t.TaxCodeId.GetValueOrDefault(), 0)].TaxCodeLink,
                Job = orderLineDto.JobUid.HasValue ? new JobLink { Name = orderLineDto.JobName, Number = orderLineDto.JobNumber, UID = orderLineDto.JobUid.GetValueOrDefault() } : null,
            };
            return orderLine;
        }

        protected override Expression<Func<ServiceOrderDto>> CombinedExpression()
        {
            // Merges the base projection with ServiceOrdersExpression into the single expression
            // that fills ServiceOrderDto.
            var combiner =  new Combiner<ServiceOrderDto>(base.CombinedExpression(), ServiceOrdersExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps orders that have no shipping method.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod).On(ShippingMethodFields.RecordId == SaleOrderFields.ShippingMethodId);
        }
        protected override Expression<Func<ServiceOrderLineDto>> CombinedLinesExpression()
        {
            var combiner = new Combiner<ServiceOrderLineDto>(base.CombinedLinesExpression(), ServiceOrdersLinesExpression());
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // A left join keeps lines that have no job; their job columns come back null, which
            // leaves JobUid null and Job unset in MapLine.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand).LeftJoin(factory.Job).On(JobFields.RecordId == SaleOrderLineFields.JobId);
        }
    }

    /// <summary>
    /// Order-level fields copied onto the contract by MapEntity.
    /// </summary>
    public class ServiceOrderDto : OrderMultiCurrencyDto
    {
        public string ShipToAddress { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public DateTime? PromisedDate { get; set; }

        public DocumentAction DeliveryIntention { get; set; }
    }

    /// <summary>
    /// JobUid decides in MapLine whether a JobLink is built.
    /// </summary>
    public class ServiceOrderLineDto : OrderLineDto
    {
        public int? AccountId { get; set; }
        public Guid? JobUid { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }

    }
}
