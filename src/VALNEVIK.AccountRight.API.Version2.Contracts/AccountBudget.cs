using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The accounts' monthly budgets of one financial year.
    /// </summary>
    public class AccountBudget
    {
        public int FinancialYear { get; set; }

        public int LastMonthInFinancialYear { get; set; }

        public IList<AccountMonthlyBudget> Budgets { get; set; }
    }
}
