/*
 * Banking settings of an account, held by Account.BankingDetails. It has no Id or RowVersion of
 * its own, so it is read and written only inside its Account.
 */
namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    public class BankingDetails
    {
        public string BankAccountNumber { get; set; }

        public string BankAccountName { get; set; }

        public string BankCode { get; set; }

        public string CompanyTradingName { get; set; }

        public bool CreateBankFile { get; set; }

        public string DirectEntryUserId { get; set; }

        public bool IncludeSelfBalancingTransaction { get; set; }

        public string StatementParticulars { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }
    }
}
