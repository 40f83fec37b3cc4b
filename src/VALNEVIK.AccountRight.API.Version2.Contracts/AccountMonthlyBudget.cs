using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An account's budget for each month of a financial year.
    /// </summary>
    public class AccountMonthlyBudget
    {
        public AccountLink Account { get; set; }

        public IList<MonthlyBudget> MonthlyBudgets { get; set; }
    }
}
