/*
 * Builds the LLBLGen QuerySpec projections for the item order layout. One projection reads an
 * order's ship-to address, comment, promised date and delivery intention from SaleOrder, plus the
 * shipping method's description. The other reads a line's prices, ship quantity and discount from
 * SaleOrderLine, with uid, name and number from Job, Item and Location. Nothing is fetched here:
 * each ToValue<T> only marks a field to read, so the expressions take effect inside a query that
 * selects with them and has those entities in its From.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderItemRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of an item order.
        /// </summary>
        private static Expression<Func<ItemOrderDto>> ItemOrdersExpression()
        {
            // ShippingMethod is the joined shipping method's Description text, not its id.
            // PromisedDate is read as DateTime?, so an order without one yields null rather than a
            // default date. DeliveryIntention is read straight into the DocumentAction enum.
            return () => new ItemOrderDto
            {
                ShipToAddress = SaleOrderFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleOrderFields.Comment.ToValue<string>(),
                PromisedDate = SaleOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleOrderFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The item, location, job, quantity and prices of an item order line.
        /// </summary>
        private static Expression<Func<ItemOrderLineDto>> ServiceOrdersLinesExpression()
        {
            // Job, item and location values are read as nullable, so a row without that data gives
            // nulls instead of failing. The four unit amounts cover both home and foreign
            // currency, each with a tax-exclusive and a tax-inclusive form.
            return () => new ItemOrderLineDto
            {
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                ItemUid = ItemFields.Uid.ToValue<Guid?>(),
                ItemName = ItemFields.ItemName.ToValue<string>(),
                ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                LocationUid = LocationFields.Uid.ToValue<Guid?>(),
                LocationName = LocationFields.Name.ToValue<string>(),
                LocationIdentifier = LocationFields.Identifier.ToValue<string>(),
                UnitAmount = SaleOrderLineFields.UnitAmount.ToValue<decimal?>(),
                UnitAmountForeign = SaleOrderLineFields.UnitAmountForeign.ToValue<decimal?>(),
                UnitAmountInclusive = SaleOrderLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                UnitAmountInclusiveForeign = SaleOrderLineFields.UnitAmountInclusiveForeign.ToValue<decimal?>(),
                ShipQuantity = SaleOrderLineFields.ShipQuantity.ToValue<decimal?>(),
                DiscountPercent = SaleOrderLineFields.DiscountPercent.ToValue<decimal?>()
            };
        }
    }
}
