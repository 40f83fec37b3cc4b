/*
 * Answers whether a debit note or purchase order in a company file is in a foreign currency. It
 * queries for a row with the given uid whose ForeignCurrencyId is not null. Each check opens and
 * disposes its own adapter on that file, so calls share no state and need no set order.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class SupplierPaymentHelper : ISupplierPaymentHelper
    {
        /// <summary>
        /// Returns false both when no business event has this uid and when one exists without a
        /// foreign currency, so callers cannot tell a missing record from a local-currency one.
        /// </summary>
        public bool IsForeignDebitNote(ApiCompanyFile apiCompanyFile, Guid guid)
        {
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                var query = new QueryFactory().BusinessEvent
                    .Where(BusinessEventFields.Uid == guid)
                    .AndWhere(BusinessEventFields.ForeignCurrencyId != DBNull.Value);

                var count = apiAdapter.FetchQuery(query);

                return count.Count > 0;
            }
        }

        public bool IsForeignPurchase(ApiCompanyFile companyFile, Guid purchaseUid, DebitSettlementLineType type)
        {
            using (var apiAdapter = new ApiAdapter(companyFile))
            {
                switch (type)
                {
                    // Debit notes are looked up as business events, the same query
                    // IsForeignDebitNote runs.
                    case DebitSettlementLineType.DebitNote:
                    {
                        var query = new QueryFactory().BusinessEvent
                            .Where(BusinessEventFields.Uid == purchaseUid)
                            .AndWhere(BusinessEventFields.ForeignCurrencyId != DBNull.Value);

                        var count = apiAdapter.FetchQuery(query);

                        return count.Count > 0;
                    }
                    case DebitSettlementLineType.PurchaseOrder:
                    {
                        var query = new QueryFactory().PurchaseOrder
                            .Where(PurchaseOrderFields.Uid == purchaseUid)
                            .AndWhere(PurchaseOrderFields.ForeignCurrencyId != DBNull.Value);

                        var count = apiAdapter.FetchQuery(query);

                        return count.Count > 0;
                    }
                    // Any other settlement line type counts as not foreign, without touching the
                    // database.
                    default:
                        return false;
                }
            }
        }
    }
}
