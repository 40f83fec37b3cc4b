/*
 * Projections for the time billing layout of sale quotes: the quote's shipping and delivery
 * fields, and a line's job, item, activity, amounts, quantity and date.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteTimeBillingRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of a time billing quote.
        /// </summary>
        private static Expression<Func<TimeBillingQuoteDto>> TimeBillingQuotesExpression()
        {
            // ShippingMethod comes from the shipping method's Description, so the query using this
            // needs ShippingMethod among its joins; DeliveryIntention is read as the
            // DocumentAction enum.
            return () => new TimeBillingQuoteDto
            {
                ShipToAddress = SaleQuoteFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleQuoteFields.Comment.ToValue<string>(),
                PromisedDate = SaleQuoteFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleQuoteFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The item or activity, job, hours or units, rate and date of a time billing quote line.
        /// </summary>
        private static Expression<Func<TimeBillingQuoteLineDto>> ServiceQuotesLinesExpression()
        {
            // A line carries both item and activity columns, all nullable, so a line that names
            // only an activity reads null item fields, and the reverse. Date is nullable too, for
            // lines without one.
            return () => new TimeBillingQuoteLineDto
            {
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                ItemUid = ItemFields.Uid.ToValue<Guid?>(),
                ItemName = ItemFields.ItemName.ToValue<string>(),
                ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                ActivityUid = ActivityFields.Uid.ToValue<Guid?>(),
                ActivityName = ActivityFields.Name.ToValue<string>(),
                UnitAmount = SaleQuoteLineFields.UnitAmount.ToValue<decimal?>(),
                UnitAmountInclusive = SaleQuoteLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                ShipQuantity = SaleQuoteLineFields.ShipQuantity.ToValue<decimal?>(),
                Date = SaleQuoteLineFields.Date.ToValue<DateTime?>()
            };
        }
    }
}
