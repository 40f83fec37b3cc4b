/*
 * Builds the LLBLGen QuerySpec projections for the professional order layout. One reads an order's
 * comment, promised date and delivery intention from SaleOrder. The other reads a line's account
 * id and date from SaleOrderLine and its job's uid, name and identifier from Job. These
 * projections read only; the enclosing query must have those entities in its From.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderProfessionalRepositoryQueryHelperEx
    {
        /// <summary>
        /// The delivery fields of a professional order.
        /// </summary>
        private static Expression<Func<ProfessionalOrderDto>> ProfessionalOrdersExpression()
        {
            // Same three delivery fields as the miscellaneous layout; no shipping address or
            // method is read here.
            return () => new ProfessionalOrderDto
            {
                Comment = SaleOrderFields.Comment.ToValue<string>(),
                PromisedDate = SaleOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleOrderFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account, job and date of a professional order line.
        /// </summary>
        private static Expression<Func<ProfessionalOrderLineDto>> ProfessionalOrdersLinesExpression()
        {
            // Beyond the account and job read for miscellaneous and service lines, a professional
            // line also carries its own Date, read as DateTime? so an undated line gives null.
            return () => new ProfessionalOrderLineDto
            {
                AccountId = SaleOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>(),
                Date = SaleOrderLineFields.Date.ToValue<DateTime?>()
            };
        }
    }
}
