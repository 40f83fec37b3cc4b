/*
 * Builds the LLBLGen QuerySpec projections for the time billing order layout. One reads an order's
 * ship-to address, comment, promised date and delivery intention from SaleOrder, plus the shipping
 * method's description. The other reads a line's rate, quantity and date from SaleOrderLine, and
 * uid, name or number from Job, Item and Activity. A line may name an item or an activity, so both
 * sets of values are nullable. The expressions take effect only inside a query that has those
 * entities in its From.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderTimeBillingRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of a time billing order.
        /// </summary>
        private static Expression<Func<TimeBillingOrderDto>> TimeBillingOrdersExpression()
        {
            // Reads the same shipping and delivery fields as the item and service order
            // projections.
            return () => new TimeBillingOrderDto
            {
                ShipToAddress = SaleOrderFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleOrderFields.Comment.ToValue<string>(),
                PromisedDate = SaleOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleOrderFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The item or activity, job, hours or units, rate and date of a time billing order line.
        /// </summary>
        private static Expression<Func<TimeBillingOrderLineDto>> ServiceOrdersLinesExpression()
        {
            // ItemUid and ActivityUid are both nullable; a line billing an activity reads null
            // item values and the reverse. Only home-currency unit amounts are read here, the
            // tax-exclusive and tax-inclusive rate, unlike the item layout's foreign ones.
            // ShipQuantity holds the line's hours or units.
            return () => new TimeBillingOrderLineDto
            {
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                ItemUid = ItemFields.Uid.ToValue<Guid?>(),
                ItemName = ItemFields.ItemName.ToValue<string>(),
                ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                ActivityUid = ActivityFields.Uid.ToValue<Guid?>(),
                ActivityName = ActivityFields.Name.ToValue<string>(),
                UnitAmount = SaleOrderLineFields.UnitAmount.ToValue<decimal?>(),
                UnitAmountInclusive = SaleOrderLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                ShipQuantity = SaleOrderLineFields.ShipQuantity.ToValue<decimal?>(),
                Date = SaleOrderLineFields.Date.ToValue<DateTime?>()
            };
        }
    }
}
