/*
 * Supplies the projections that read the professional-layout fields of a sale quote and of its
 * lines. They are only expressions, so the query that uses them must include SaleQuote,
 * SaleQuoteLine and Job.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class QuoteProfessionalRepositoryQueryHelperEx
    {
        /// <summary>
        /// The delivery fields of a professional quote.
        /// </summary>
        private static Expression<Func<ProfessionalQuoteDto>> ProfessionalQuotesExpression()
        {
            return () => new ProfessionalQuoteDto
            {
                Comment = SaleQuoteFields.Comment.ToValue<string>(),
                PromisedDate = SaleQuoteFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleQuoteFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account, job and date of a professional quote line.
        /// </summary>
        private static Expression<Func<ProfessionalQuoteLineDto>> ProfessionalQuotesLinesExpression()
        {
            // AccountId and the job fields are read as nullable, so a line with no account or job
            // gives null instead of failing the conversion.
            return () => new ProfessionalQuoteLineDto
            {
                AccountId = SaleQuoteLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                Date = SaleQuoteLineFields.Date.ToValue<DateTime?>()
            };
        }
    }
}
