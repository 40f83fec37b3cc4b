namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A transaction of a bank reconciliation report group.
    /// </summary>
    public class BankReconciliationAccountDetail
    {
        public string IDNo { get; set; }

        public string DateOccurred { get; set; }

        public string MemoOrPayee { get; set; }

        /// <summary>
        /// Deposit and Withdraw are kept as report text, not decimals.
        /// </summary>
        public string Deposit { get; set; }

        public string Withdraw { get; set; }
    }
}
