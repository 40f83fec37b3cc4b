/*
 * Bank and statement fields of a supplier's payment details. MapEntity builds
 * SupplierPaymentDetails only when SupplierPaymentDetailsId is non-null, and copies StatementCode
 * and StatementReference only for NZ files.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class SupplierPaymentDetailsDto
    {
        public string BSBNumber { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccountNumber { get; set; }
        public SupplierRefundDetailsDto Refund { get; set; }
        public string StatementCode { get; set; }
        public string StatementReference { get; set; }
        public string StatementText { get; set; }
        public int? SupplierPaymentDetailsId { get; set; }
    }
}
