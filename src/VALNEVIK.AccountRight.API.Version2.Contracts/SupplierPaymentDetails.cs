namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How the company pays a supplier electronically; the statement code and reference are New Zealand's statement extension.
    /// </summary>
    public class SupplierPaymentDetails
    {
        public string BSBNumber { get; set; }

        public string BankAccountName { get; set; }

        public string BankAccountNumber { get; set; }

        public string StatementText { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }

        public SupplierRefundDetails Refund { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }

        public ContractExtension NZStatementExtension { get; set; } = new ContractExtension();
    }
}
