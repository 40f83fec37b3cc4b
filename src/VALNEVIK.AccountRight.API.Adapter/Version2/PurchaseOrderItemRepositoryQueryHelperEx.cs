/*
 * Reads item-layout purchase orders and their lines from a company file and maps them into
 * PurchaseOrderItem contract objects. GetEntities first loads the tax code links into a field that
 * MapLine later indexes, so that load must run before any mapping. The layout filter keeps orders
 * whose layout value is Item or null. Line rows come back from one query and are grouped by their
 * parent order id. MapEntity pairs each line with its subtotal row, sorts the lines by number and
 * converts each one through MapLine, while the combined expressions and joins add shipping method,
 * job, item, location and business event line data to the base projections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Web;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Context;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using Task = System.Threading.Tasks.Task;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    partial class PurchaseOrderItemRepositoryQueryHelperEx : PurchaseOrderRepositoryQueryHelperMultiCurrencyBaseEx<PurchaseOrderItem, PurchaseOrderItemLine,  PurchaseOrderItemDto, PurchaseOrderItemLineDto>
    {
        /// <summary>
        /// Maps a tax code record id to its link and type. It is replaced on every GetEntities
        /// call, and MapLine indexes it with the subtotal's tax code id, or 0 when there is no id,
        /// so a key that isn't present throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, TaxCodeLinkAndType> _taxCodeLinks;

        public PurchaseOrderItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IEnumerable<PurchaseOrderItem> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // This adapter is disposed before the base fetch runs, so it is used only to load the
            // tax code links.
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                _taxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(apiAdapter);
            }
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override IPredicateExpression ApplyLayoutFilter()
        {
            // The IsNull branch admits orders with no layout value, so orders that have no layout
            // setting are treated as item orders alongside those explicitly set to Item.
            return new PredicateExpression(new FieldCompareValuePredicate(
                        Functions.Coalesce(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout), default(Huxley.API.Enums.LayoutType)),
                        null, ComparisonOperator.Equal, Huxley.API.Enums.LayoutType.Item))
                   .Or(PurchaseOrderPropertyFields.ValueInt.SetObjectAlias(AliasLayout).IsNull());
        }

        protected override Dictionary<int, List<PurchaseOrderItemLineDto>> FetchOrderLines( IPredicate filterPredicate, ApiAdapter adapter)
        {
            // Each order id gets one list of its line rows. An order with no lines gets no key at
            // all, not an empty list.
            return adapter.FetchQuery<PurchaseOrderItemLineDto>(OrderLinesQuery(filterPredicate))
                .GroupBy(l=> l.ParentPurchaseOrderId)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        protected override OrderLayoutType? PurchaseOrderType => OrderLayoutType.Item;

        protected override void MapEntity(PurchaseOrderItem entity, PurchaseOrderItemDto order, 
            IList<PurchaseOrderItemLineDto> lines, IList<PurchaseOrderLineQueryDto> subtotals, 
            PurchaseOrderLineQueryDto freightLine)
        {
            // The base call runs first because the line mapping below reads entity.IsTaxInclusive
            // and entity.ForeignCurrency after it, so the lines use whatever the base assigned.
            base.MapEntity(entity, order, lines, subtotals, freightLine);
            entity.Comment = order.Comment;
            entity.OrderDeliveryStatus= order.DeliveryIntention.MapToDocumentAction();
            entity.PromisedDate = order.PromisedDate;
            entity.ShippingMethod = order.ShippingMethod;
            var mappedLines = lines
                .GroupJoin(subtotals, line=> line.RecordId,
                    subtotal=> subtotal.RecordId, (line, ps)=> new { line, ps})
                .SelectMany(
                    a=> a.ps.DefaultIfEmpty(), (a,p)=> new {a, p})
                .OrderBy(
                    a=> a.a.line.LineNumber)
                .Select(a=> MapLine(a.a.line, a.p, entity.IsTaxInclusive, entity.ForeignCurrency != null));

            // ToArray runs the deferred query here, so any failed tax code lookup in MapLine
            // surfaces during this assignment.
            entity.Lines = mappedLines.ToArray();
        }

        /// <summary>
        /// Builds one contract line from a line row and its optional subtotal. A null discount,
        /// quantity, received quantity or unit amount becomes 0. The unit price takes the exclusive
        /// or the inclusive amount depending on isTaxInclusive. The job, item and location links
        /// are created only when their Uid is present, and stay null otherwise.
        /// </summary>
        private PurchaseOrderItemLine MapLine(PurchaseOrderItemLineDto orderLineDto, 
            PurchaseOrderLineQueryDto subTotal, bool isTaxInclusive, bool isForeign = false)
        {
            var mappedLine = new PurchaseOrderItemLine
            {
                RowID = orderLineDto.RecordId,
                RowVersion = orderLineDto.ChangeCtr.ToLong(),
                Description = orderLineDto.Description,
                Type = orderLineDto.Type.MapToOrderLineType(),
                DiscountPercent = orderLineDto.DiscountPercent ?? 0,
                BillQuantity = orderLineDto.Quantity ?? 0,
                ReceivedQuantity = orderLineDto.ReceivedQuantity ?? 0,
                UnitPrice = !isTaxInclusive ? orderLineDto.UnitAmount ?? 0 : orderLineDto.UnitAmountInclusive ?? 0,
                Total = GetLineTotal(subTotal, isTaxInclusive),
                TaxCode = _taxCodeLinks[subTotal.Maybe(t=> t.TaxCodeId ?? 0)].TaxCodeLink,
                Job = orderLineDto.JobUid==null ? null: new JobLink
                {
                    Name = orderLineDto.JobName,
                    Number = orderLineDto.JobNumber,
                    UID = orderLineDto.JobUid.GetValueOrDefault()
                },
                Item = orderLineDto.ItemUid == null ? null: new ItemLink
                {
                    Name = orderLineDto.ItemName,
                    Number = orderLineDto.ItemNumber,
                    UID = orderLineDto.ItemUid.GetValueOrDefault()
                },
                Location = orderLineDto.LocationUid == null ? null : new LocationLink
                {
                    Name = orderLineDto.LocationName,
                    Identifier = orderLineDto.LocationIdentifier,
                    UID = orderLineDto.LocationUid.GetValueOrDefault()
                }
            };
            
            // Foreign-currency amounts are filled only for orders with a foreign currency;
            // otherwise those properties keep their default values.
            if (isForeign)
            {
                mappedLine.UnitPriceForeign = !isTaxInclusive ? orderLineDto.UnitAmountForeign ?? 0 : orderLineDto.UnitAmountInclusiveForeign ?? 0;
                mappedLine.TotalForeign = GetLineTotalForeign(subTotal, isTaxInclusive);
            }

            return mappedLine;

         }

        /// <summary>
        /// Merges the base header projection with the item-order projection so that a single query
        /// fills both sets of fields.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<PurchaseOrderItemDto>> CombinedExpression()
        {
            var combiner = new Combiner<PurchaseOrderItemDto>(new[]
            {
                base.CombinedExpression(), this.ItemOrdersExpression()
            });
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // A left join keeps orders that have no shipping method; the shipping method columns
            // then come back null.
            return base.CombinedExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.ShippingMethod).On(ShippingMethodFields.RecordId == PurchaseOrderFields.ShippingMethodId);
        }

        protected override System.Linq.Expressions.Expression<Func<PurchaseOrderItemLineDto>> CombinedLinesExpression()
        {
            var combiner = new Combiner<PurchaseOrderItemLineDto>(new[]
            {
                base.CombinedLinesExpression(), this.ServiceOrdersLinesExpression()
            });
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedLinesExpressionRelatedJoins(QueryFactory factory,
            IJoinOperand currentJoinOperand)
        {
            // Left joins keep lines that have no job, item or location; their link columns come
            // back null, and MapLine leaves those links unset.
            return base.CombinedLinesExpressionRelatedJoins(factory, currentJoinOperand)
                .LeftJoin(factory.Job).On(JobFields.RecordId == PurchaseOrderLineFields.JobId)
                .LeftJoin(factory.Item).On(ItemFields.RecordId == PurchaseOrderLineFields.ItemId)
                .LeftJoin(factory.Location).On(LocationFields.RecordId == PurchaseOrderLineFields.LocationId)
                .LeftJoin(factory.BusinessEventLine).On(BusinessEventLineFields.PurchaseOrderItemLineId == PurchaseOrderLineFields.RecordId)
                ;
        }
    }
}
