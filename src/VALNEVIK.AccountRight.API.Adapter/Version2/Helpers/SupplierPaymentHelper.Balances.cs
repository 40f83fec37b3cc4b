/*
 * Reads the balances due of bills and the suppliers of bills or purchase orders, by UID. Both
 * balance methods share GetBillBalanceRows, which works out the local and the foreign balance in
 * SQL in one query; each method then shapes the rows its own way. GetPaymentLinesSuppliersUIDs
 * queries BusinessEvent and PurchaseOrder separately, merges the rows into a dictionary keyed by
 * UID and answers position for position in the caller's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Services;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class SupplierPaymentHelper
    {
        /// <summary>
        /// One bill row as fetched. The nullable members mirror columns that can be NULL; the
        /// public methods turn null balances and card ids into 0.
        /// </summary>
        private class BillBalanceRow
        {
            public Guid Uid { get; set; }
            public int RecordId { get; set; }
            public int? CardId { get; set; }
            public int? ForeignCurrencyId { get; set; }
            public decimal? BalanceDue { get; set; }
            public decimal? BalanceDueForeign { get; set; }
        }

        /// <summary>
        /// Unknown UIDs and events that are not bills are dropped, so the list can be shorter than
        /// the input and follows database order rather than input order.
        /// </summary>
        public IEnumerable<BillBalance> GetBillsBalances(ApiCompanyFile apiCompanyFile, Guid[] billUids)
        {
            return GetBillBalanceRows(apiCompanyFile, billUids)
                .Select(r => new BillBalance { BillUid = r.Uid, BillId = r.RecordId, BalanceDue = r.BalanceDue.GetValueOrDefault(), ForeignCurrencyId = r.ForeignCurrencyId })
                .ToList();
        }

        /// <summary>
        /// foreign picks which computed balance is reported: true reads BalanceDueForeign, false
        /// reads BalanceDue. A bill with no card gets CardId 0.
        /// </summary>
        public IEnumerable<BillBalanceWithCard> GetBillsBalancesAndSuppliers(ApiCompanyFile apiCompanyFile, Guid[] billUids, bool foreign)
        {
            return GetBillBalanceRows(apiCompanyFile, billUids)
                .Select(r => new BillBalanceWithCard
                {
                    BillUid = r.Uid,
                    BillId = r.RecordId,
                    BalanceDue = (foreign ? r.BalanceDueForeign : r.BalanceDue).GetValueOrDefault(),
                    ForeignCurrencyId = r.ForeignCurrencyId,
                    CardId = r.CardId.GetValueOrDefault()
                })
                .ToList();
        }

        public Tuple<Guid, string>[] GetPaymentLinesSuppliersUIDs(ApiCompanyFile apiCompanyFile, Guid[] purchaseUids)
        {
            // Distinct only shortens the IN list. The answer below is built from the original
            // array, so duplicates and order survive.
            var uids = (purchaseUids ?? new Guid[0]).Distinct().ToArray();
            var suppliers = new Dictionary<Guid, Tuple<Guid, string>>();
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                var bills = factory.Create()
                    .From(factory.BusinessEvent.InnerJoin(factory.Card).On(BusinessEventFields.CardId == CardFields.RecordId))
                    .Select(() => new Tuple<Guid, Guid, string>(BusinessEventFields.Uid.ToValue<Guid>(), CardFields.Uid.ToValue<Guid>(), CardFields.CardIdentifier.ToValue<string>()))
                    .Where(BusinessEventFields.Uid.In(uids.Cast<object>().ToArray()));
                var orders = factory.Create()
                    .From(factory.PurchaseOrder.InnerJoin(factory.Card).On(PurchaseOrderFields.CardId == CardFields.RecordId))
                    .Select(() => new Tuple<Guid, Guid, string>(PurchaseOrderFields.Uid.ToValue<Guid>(), CardFields.Uid.ToValue<Guid>(), CardFields.CardIdentifier.ToValue<string>()))
                    .Where(PurchaseOrderFields.Uid.In(uids.Cast<object>().ToArray()));
                // The order rows come second, so if a UID matched both a bill and an order the
                // order's supplier wins. The indexer overwrites instead of throwing on a repeated
                // key.
                foreach (var row in adapter.FetchQuery(bills).Concat(adapter.FetchQuery(orders)))
                {
                    suppliers[row.Item1] = Tuple.Create(row.Item2, row.Item3);
                }
            }

            // Gives one entry per input UID, duplicates included, and (Guid.Empty, null) where
            // nothing matched. For example, [A, X, A] with only A known gives [supA, (Empty,
            // null), supA]. Null input gives an empty array.
            return (purchaseUids ?? new Guid[0])
                .Select(uid => suppliers.TryGetValue(uid, out var supplier) ? supplier : Tuple.Create(Guid.Empty, (string)null))
                .ToArray();
        }

        /// <summary>
        /// The bills with the UIDs: each one's balance due, total less what is paid of it, and in its own currency when foreign.
        /// </summary>
        private static List<BillBalanceRow> GetBillBalanceRows(ApiCompanyFile apiCompanyFile, Guid[] billUids)
        {
            if (billUids == null || billUids.Length == 0)
            {
                return new List<BillBalanceRow>();
            }

            // Balance = (amount + tax) - (applied - allocated). For example, 100 + 10 - (50 - 20)
            // = 80. Under standard SQL a NULL in any of the four columns makes the result NULL,
            // which the callers read as 0.
            var balanceDue = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmount, BusinessEventFields.CachedTaxAmount, BusinessEventFields.AppliedAmount, BusinessEventFields.AllocatedAmount
            });
            // The same formula over the foreign-currency columns, so the foreign balance is in the
            // bill's own currency.
            var balanceDueForeign = new DbFunctionCall("({0} + {1}) - ({2} - {3})", new object[]
            {
                BusinessEventFields.CachedAmountForeign, BusinessEventFields.CachedTaxAmountForeign, BusinessEventFields.AppliedAmountForeign, BusinessEventFields.AllocatedAmountForeign
            });
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                // The type filter means UIDs of non-bill events return nothing, even when they
                // exist.
                var query = factory.Create()
                    .Select(() => new BillBalanceRow
                    {
                        Uid = BusinessEventFields.Uid.ToValue<Guid>(),
                        RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                        CardId = BusinessEventFields.CardId.ToValue<int?>(),
                        ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                        BalanceDue = new EntityField2("BalanceDue", balanceDue).ToValue<decimal?>(),
                        BalanceDueForeign = new EntityField2("BalanceDueForeign", balanceDueForeign).ToValue<decimal?>()
                    })
                    .Where(BusinessEventFields.Uid.In(billUids.Distinct().Cast<object>().ToArray()) & BusinessEventFields.Type == (int)BusinessEventOfType.Bill);
                return adapter.FetchQuery(query).ToList();
            }
        }
    }
}
