/*
 * Projections for the item layout of sale quotes: one for the quote's shipping and delivery
 * fields, one for a line's job, item, prices, quantity, discount and account. Both are expression
 * trees that the query using them reads rows into DTOs with.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteItemRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of an item quote.
        /// </summary>
        private static Expression<Func<ItemQuoteDto>> ItemQuotesExpression()
        {
            // ShippingMethod reads the shipping method's Description, so the query using this
            // needs ShippingMethod among its joins; DeliveryIntention is read as the
            // DocumentAction enum.
            return () => new ItemQuoteDto
            {
                ShipToAddress = SaleQuoteFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleQuoteFields.Comment.ToValue<string>(),
                PromisedDate = SaleQuoteFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleQuoteFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The item (or, on a service line, the account), job, quantity and prices of an item quote line.
        /// </summary>
        private static Expression<Func<ItemQuoteLineDto>> ServiceQuotesLinesExpression()
        {
            // The job and item UIDs and AccountId are nullable, so a line that names no job, no
            // item or no account reads as null there rather than failing.
            return () => new ItemQuoteLineDto
            {
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                ItemUid = ItemFields.Uid.ToValue<Guid?>(),
                ItemName = ItemFields.ItemName.ToValue<string>(),
                ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                UnitAmount = SaleQuoteLineFields.UnitAmount.ToValue<decimal?>(),
                UnitAmountInclusive = SaleQuoteLineFields.UnitAmountInclusive.ToValue<decimal?>(),
                ShipQuantity = SaleQuoteLineFields.ShipQuantity.ToValue<decimal?>(),
                DiscountPercent = SaleQuoteLineFields.DiscountPercent.ToValue<decimal?>(),
                AccountId = SaleQuoteLineFields.AccountId.ToValue<int?>()
            };
        }
    }
}
