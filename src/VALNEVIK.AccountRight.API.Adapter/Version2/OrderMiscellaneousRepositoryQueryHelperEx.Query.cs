/*
 * Builds the LLBLGen QuerySpec projections for the miscellaneous order layout. One reads an
 * order's comment, promised date and delivery intention from SaleOrder. The other reads a line's
 * account id from SaleOrderLine and its job's uid, name and identifier from Job. The expressions
 * fetch nothing alone; they are used inside a query that selects with them and has those entities
 * in its From.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderMiscellaneousRepositoryQueryHelperEx
    {
        /// <summary>
        /// The delivery fields of a miscellaneous order.
        /// </summary>
        private static Expression<Func<MiscellaneousOrderDto>> MiscellaneousOrdersExpression()
        {
            // Unlike the item and service layouts, no ship-to address or shipping method is read
            // for this layout.
            return () => new MiscellaneousOrderDto
            {
                Comment = SaleOrderFields.Comment.ToValue<string>(),
                PromisedDate = SaleOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleOrderFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account and job of a miscellaneous order line.
        /// </summary>
        private static Expression<Func<MiscellaneousOrderLineDto>> MiscellaneousOrdersLinesExpression()
        {
            // AccountId is the raw int? key of the line's account, not a link object. The job
            // values are nullable, so a row without job data reads null.
            return () => new MiscellaneousOrderLineDto
            {
                AccountId = SaleOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }
}
