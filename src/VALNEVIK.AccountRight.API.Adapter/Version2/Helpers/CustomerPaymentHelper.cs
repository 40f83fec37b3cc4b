/*
 * Answers whether a business event or a sale order in a company file is in a foreign currency, by
 * querying for a row with the given UID and a non-null ForeignCurrencyId and checking whether any
 * row came back. Each method opens its own ApiAdapter for the company file and disposes it when
 * the query ends, so calls share no state. IsForeignSale chooses the table from the settlement
 * line type.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using System;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class CustomerPaymentHelper : ICustomerPaymentHelper
    {
        /// <summary>
        /// Returns true only when an event with this UID exists and has a foreign currency set; an
        /// unknown UID also gives false, just like a local-currency event.
        /// </summary>
        public bool IsForeignBusinessEvent(ApiCompanyFile companyFile, Guid businessEventUId)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var queryFactory = new QueryFactory();
                var q = queryFactory.BusinessEvent
                    .Where(BusinessEventFields.Uid == businessEventUId)
                    .AndWhere(BusinessEventFields.ForeignCurrencyId.IsNotNull());
                var retrieved = adapter.FetchQuery(q);
                return retrieved.Count > 0;
            }
        }

        /// <summary>
        /// CashPurchase lines are checked against business events and Item lines against sale
        /// orders; an unknown UID gives false.
        /// </summary>
        public bool IsForeignSale(ApiCompanyFile companyFile, Guid saleUid, CreditSettlementLineType type)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var q = new QueryFactory();
                if (type == CreditSettlementLineType.CashPurchase)
                {
                    var query = q.BusinessEvent
                        .Where(BusinessEventFields.Uid == saleUid)
                        .AndWhere(BusinessEventFields.ForeignCurrencyId.IsNotNull());
                    var retrieved = adapter.FetchQuery(query);
                    return retrieved.Count > 0;
                }

                if (type == CreditSettlementLineType.Item)
                {
                    var query = q.SaleOrder
                        .Where(SaleOrderFields.Uid == saleUid)
                        .AndWhere(SaleOrderFields.ForeignCurrencyId.IsNotNull());
                    var retrieved = adapter.FetchQuery(query);
                    return retrieved.Count > 0;
                }

                // Any other line type returns false without running a query.
                return false;
            }
        }
    }
}
