/*
 * Reports whether a credit settlement has a line that points to a sale order whose status is
 * converted to invoice. It runs its own query through a new adapter on the company file.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class CreditSettlementRepositoryCommandHelper
    {
        /// <summary>
        /// True when the settlement applies credit to an order that has since been converted to an invoice.
        /// </summary>
        private static bool HasConvertedSaleOrders(ApiCompanyFile apiCompanyFile, int settlementId)
        {
            // The adapter exists only for this check and is disposed when it finishes.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                var query = factory.Create()
                    .From(factory.BusinessEventLine.InnerJoin(factory.SaleOrder).On(BusinessEventLineFields.SaleOrderId == SaleOrderFields.RecordId))
                    .Select(() => SaleOrderFields.RecordId.ToValue<int>())
                    .Where(BusinessEventLineFields.ParentId == settlementId)
                    .AndWhere(SaleOrderFields.Status == (int)SaleOrderStatus.ConvertedToInvoice);
                // FetchQuery brings back every matching order id, and Any then tests whether there
                // was at least one.
                return adapter.FetchQuery(query).Any();
            }
        }
    }
}
