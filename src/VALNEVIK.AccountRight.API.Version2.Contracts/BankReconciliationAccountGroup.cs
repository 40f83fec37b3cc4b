using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A group of a bank reconciliation report (the outstanding transactions of a kind) and its totals.
    /// </summary>
    public class BankReconciliationAccountGroup
    {
        public string GroupName { get; set; }

        /// <summary>
        /// The group's totals, kept as report text like its lines' amounts rather than as decimals.
        /// </summary>
        public string TotalDeposit { get; set; }

        public string TotalWithdrawal { get; set; }

        public List<BankReconciliationAccountDetail> BankReconciliationAccountDetailList { get; set; }
    }
}
