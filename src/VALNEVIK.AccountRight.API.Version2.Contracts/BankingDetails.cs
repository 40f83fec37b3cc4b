namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The bank details of a bank account; BSBNumber for Australia, the statement fields for New Zealand.
    /// </summary>
    public class BankingDetails
    {
        public ComplianceRegion ComplianceRegion { get; set; }

        /// <summary>
        /// Australian accounts only; New Zealand accounts use the statement fields instead.
        /// </summary>
        public string BSBNumber { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountName { get; set; }

        public string BankCode { get; set; }

        public string CompanyTradingName { get; set; }

        public bool CreateBankFiles { get; set; }

        public string DirectEntryUserId { get; set; }

        public bool IncludeSelfBalancingTransaction { get; set; }

        /// <summary>
        /// The statement fields apply to New Zealand accounts, per ComplianceRegion.
        /// </summary>
        public string StatementParticulars { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }
    }
}
