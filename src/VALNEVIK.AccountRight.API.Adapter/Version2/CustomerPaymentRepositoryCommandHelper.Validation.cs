using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CustomerPaymentRepositoryCommandHelper
    {
        /// <summary>
        /// Whether the payment can be deleted: not when it pays an order since converted to an invoice, nor when it has been
        /// taken to the bank (a bank deposit, made by the system, holds it).
        /// </summary>
        private static DeletableStatus GetDeletableStatus(ApiCompanyFile apiCompanyFile, int paymentId)
        {
            // Both queries must be fetched inside this using block. Any() materialises each one
            // before the adapter is disposed.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                // This finds the sale orders that this payment's lines point at and that have
                // status ConvertedToInvoice.
                var convertedOrders = factory.Create()
                    .From(factory.BusinessEventLine.InnerJoin(factory.SaleOrder).On(BusinessEventLineFields.SaleOrderId == SaleOrderFields.RecordId))
                    .Select(() => SaleOrderFields.RecordId.ToValue<int>())
                    .Where(BusinessEventLineFields.ParentId == paymentId)
                    .AndWhere(SaleOrderFields.Status == (int)SaleOrderStatus.ConvertedToInvoice);
                // This finds any line whose DepositedEventId is this payment, meaning a deposit
                // already holds it.
                var deposits = factory.Create()
                    .Select(() => BusinessEventLineFields.RecordId.ToValue<int>())
                    .Where(BusinessEventLineFields.DepositedEventId == paymentId);

                return new DeletableStatus
                {
                    IsConvertedOrder = adapter.FetchQuery(convertedOrders).Any(),
                    IsTransfer = adapter.FetchQuery(deposits).Any()
                };
            }
        }

        /// <summary>
        /// A line must name an invoice (or, for an order line, an order) of the company file.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateLinkExist(IDictionary<Guid, Tuple<int, int?>> invoicesMap,
            IDictionary<Guid, Tuple<int, int?>> ordersMap, CustomerPaymentLine line, int index)
        {
            // Order lines are looked up in ordersMap. Every other line type is looked up in
            // invoicesMap.
            var map = line.Type == CustomerPaymentLineType.Order ? ordersMap : invoicesMap;
            if (!map.ContainsKey(line.UID))
            {
                // The path always names Invoices[index], whatever the line type, because index is
                // the position within Invoices.
                yield return new ValidationResult(ValidationErrorCodes.LinkNotFound, $"Invoices[{index}].UID");
            }
        }
    }
}
