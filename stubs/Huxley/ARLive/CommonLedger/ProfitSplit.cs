// Stand-in for AccountRight Live's common ledger profit split: moves a share of equity account balances to other
// equity accounts, by the company file's ProfitSplit rows (plain names of the stand-in's own):
//   "ProfitSplit": {"FromAccountRecordId": 12, "ToAccountRecordId": 14, "Percentage": 50}
// The amount moved is the percentage of the from-account's balance, rounded to cents; header accounts above either
// account follow. A file without ProfitSplit rows splits nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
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

            List<(int From, int To, decimal Percentage)> splits;
            lock (store.SyncRoot)
            {
                splits = store.Rows("ProfitSplit")
                    .Select(r => (From: r.GetInt("FromAccountRecordId") ?? 0, To: r.GetInt("ToAccountRecordId") ?? 0, Percentage: r.GetDecimal("Percentage")))
                    .ToList();
            }

            var changed = false;
            foreach (var split in splits)
            {
                if (!accounts.TryGetValue(split.From, out var from) || !accounts.TryGetValue(split.To, out var to))
                    continue;
                var amount = Math.Round(from.CurrentBalance * split.Percentage / 100m, 2, MidpointRounding.AwayFromZero);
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
