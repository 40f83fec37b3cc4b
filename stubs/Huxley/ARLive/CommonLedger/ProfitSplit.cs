// Stand-in for AccountRight Live's common ledger profit split: moves the current year's earnings to the accounts of the
// partners, by the company file's profit split of the current fiscal year (AccountingProperty.CurrentFiscalYear):
//   ProfitSplit           {RecordId, CompanyType (0 none, 1 custom, 2 full path), FiscalYear}
//   ProfitSplitAllocation {RecordId, ProfitSplitId, PartnerAccountId, CurrentEarningsAccountId, RetainedEarningsAccountId,
//                          AllocationType (1 percentage, 2 fixed amount), AllocationValue, LineNumber}
// Each allocation moves its share of the balance of the linked current earnings account (CompanyDefaultAccount
// CurrentEarningsAccount), rounded to cents, to its current earnings account; header accounts above either account
// follow. A file without a profit split for the year splits nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.ARLive.CommonLedger
{
    /// <summary>An equity account's balance, as the profit split works on it.</summary>
    public class EquityAccount : IHaveProfitSplit
    {
        public int AccountRecordId { get; set; }

        public int? ParentAccountRecordId { get; set; }

        public decimal CurrentBalance { get; set; }
    }

    public static class ProfitSplitExtensions
    {
        /// <summary>Applies the company file's profit split to the balances; true when any balance changed.</summary>
        public static bool ApplyProfitSplit<T>(this IEnumerable<T> equityAccounts, ICompanyFile companyFile) where T : class, IHaveProfitSplit
        {
            var accounts = equityAccounts?.ToDictionary(a => a.AccountRecordId) ?? throw new ArgumentNullException(nameof(equityAccounts));
            var store = CompanyFile.Of(companyFile).Store;

            int? earningsAccountId;
            List<(int To, ProfitSplitAllocationType Type, decimal Value)> splits;
            lock (store.SyncRoot)
            {
                var fiscalYear = store.Rows("AccountingProperty").Select(r => r.GetInt("CurrentFiscalYear")).FirstOrDefault();
                var split = store.Rows("ProfitSplit").FirstOrDefault(r => r.GetInt("FiscalYear") == fiscalYear && r.GetInt("CompanyType") != (int)ProfitSplitCompanyType.None);
                earningsAccountId = store.Rows("CompanyDefaultAccount")
                    .FirstOrDefault(r => r.GetInt("AccountIndex") == (int)DefaultAccountSettingType.CurrentEarningsAccount)?.GetInt("AccountRecordId");
                splits = store.Rows("ProfitSplitAllocation")
                    .Where(r => split != null && r.GetInt("ProfitSplitId") == split.GetInt("RecordId"))
                    .OrderBy(r => r.GetInt("LineNumber"))
                    .Select(r => (To: r.GetInt("CurrentEarningsAccountId") ?? 0, Type: (ProfitSplitAllocationType)(r.GetInt("AllocationType") ?? 0), Value: r.GetDecimal("AllocationValue")))
                    .ToList();
            }

            if (earningsAccountId == null || !accounts.TryGetValue(earningsAccountId.Value, out var from))
                return false;
            var earnings = from.CurrentBalance;
            var changed = false;
            foreach (var split in splits)
            {
                if (!accounts.TryGetValue(split.To, out var to) || to == from)
                    continue;
                var amount = split.Type == ProfitSplitAllocationType.FixedAmount
                    ? split.Value
                    : Math.Round(earnings * split.Value / 100m, 2, MidpointRounding.AwayFromZero);
                if (amount == 0m)
                    continue;
                Move(accounts, from, -amount);
                Move(accounts, to, amount);
                changed = true;
            }
            return changed;
        }

        private static void Move<T>(IDictionary<int, T> accounts, T account, decimal amount) where T : class, IHaveProfitSplit
        {
            for (var current = account; current != null;)
            {
                current.CurrentBalance += amount;
                current = current.ParentAccountRecordId is int parentId && accounts.TryGetValue(parentId, out var parent) ? parent : default(T);
            }
        }
    }
}
