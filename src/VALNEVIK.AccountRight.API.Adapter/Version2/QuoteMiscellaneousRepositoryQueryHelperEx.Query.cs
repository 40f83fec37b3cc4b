/*
 * Projections for the miscellaneous layout of sale quotes: the quote adds only comment, promised
 * date and delivery intention, with no address or shipping method, and each line adds its account
 * id and job.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteMiscellaneousRepositoryQueryHelperEx
    {
        /// <summary>
        /// The delivery fields of a miscellaneous quote.
        /// </summary>
        private static Expression<Func<MiscellaneousQuoteDto>> MiscellaneousQuotesExpression()
        {
            // PromisedDate is nullable, so a quote without one reads as null.
            return () => new MiscellaneousQuoteDto
            {
                Comment = SaleQuoteFields.Comment.ToValue<string>(),
                PromisedDate = SaleQuoteFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleQuoteFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account and job of a miscellaneous quote line.
        /// </summary>
        private static Expression<Func<MiscellaneousQuoteLineDto>> MiscellaneousQuotesLinesExpression()
        {
            // The job columns are nullable, so a line with no job gives a null UID, name and
            // number.
            return () => new MiscellaneousQuoteLineDto
            {
                AccountId = SaleQuoteLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }
}
