/*
 * Projections for the service layout of sale quotes: the quote's shipping and delivery fields, and
 * a line's account id and job.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteServiceRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of a service quote.
        /// </summary>
        private static Expression<Func<ServiceQuoteDto>> ServiceQuotesExpression()
        {
            // ShippingMethod comes from the shipping method's Description, so the query using this
            // needs ShippingMethod among its joins; DeliveryIntention is read as the
            // DocumentAction enum.
            return () => new ServiceQuoteDto
            {
                ShipToAddress = SaleQuoteFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleQuoteFields.Comment.ToValue<string>(),
                PromisedDate = SaleQuoteFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleQuoteFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account and job of a service quote line.
        /// </summary>
        private static Expression<Func<ServiceQuoteLineDto>> ServiceQuotesLinesExpression()
        {
            // AccountId and the job columns are nullable, so a line with no account or no job
            // reads as null there.
            return () => new ServiceQuoteLineDto
            {
                AccountId = SaleQuoteLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }
}
