/*
 * Builds the LLBLGen QuerySpec projections for the service order layout. One reads an order's
 * ship-to address, comment, promised date and delivery intention from SaleOrder, plus the shipping
 * method's description. The other reads a line's account id from SaleOrderLine and its job's uid,
 * name and identifier from Job. These fields are fetched only by a query that selects with the
 * expressions and has those entities in its From.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class OrderServiceRepositoryQueryHelperEx
    {
        /// <summary>
        /// The shipping and delivery fields of a service order.
        /// </summary>
        private static Expression<Func<ServiceOrderDto>> ServiceOrdersExpression()
        {
            // Reads the same five fields as the item layout's order projection, including the
            // shipping method's description text.
            return () => new ServiceOrderDto
            {
                ShipToAddress = SaleOrderFields.Address.ToValue<string>(),
                ShippingMethod = ShippingMethodFields.Description.ToValue<string>(),
                Comment = SaleOrderFields.Comment.ToValue<string>(),
                PromisedDate = SaleOrderFields.PromisedDate.ToValue<DateTime?>(),
                DeliveryIntention = SaleOrderFields.DeliveryIntention.ToValue<DocumentAction>()
            };
        }

        /// <summary>
        /// The account and job of a service order line.
        /// </summary>
        private static Expression<Func<ServiceOrderLineDto>> ServiceOrdersLinesExpression()
        {
            // A service line is priced by account, not by item, so only AccountId and the nullable
            // job values are read.
            return () => new ServiceOrderLineDto
            {
                AccountId = SaleOrderLineFields.AccountId.ToValue<int?>(),
                JobUid = JobFields.Uid.ToValue<Guid?>(),
                JobName = JobFields.Name.ToValue<string>(),
                JobNumber = JobFields.Identifier.ToValue<string>()
            };
        }
    }
}
