/*
 * Adds one DuplicateData error to the caller's list when the payment request settles the same sale
 * on more than one invoice line.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class AuNetSettlementMethodService
    {
        /// <summary>
        /// A net settlement pays each invoice once: an invoice on more than one line of the payment is refused.
        /// </summary>
        private void ValidateDuplicatedInvoices(List<ValidationResult> validationResults)
        {
            // Only invoice lines with a sale are grouped, by sale UID: lines A and B for sale x
            // and line C for sale y give [x]. Other line types and lines without a sale are
            // ignored.
            var duplicated = PaymentRequest.Lines
                .Where(line => line.Type == CustomerPaymentLineType.Invoice && line.Sale != null)
                .GroupBy(line => line.Sale.UID)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key)
                .ToList();

            if (duplicated.Any())
            {
                // One error covers all duplicates; it points at the Lines collection and lists
                // each duplicated UID once.
                validationResults.Add(new ValidationResult(ValidationErrorCodes.DuplicateData,
                    JSonPath.PathFor<CustomerPaymentRecordWithDiscountsAndFees, IEnumerable<CustomerPaymentRecordWithDiscountsAndFeesLine>>(c => c.Lines),
                    Severity.Error,
                    $"An invoice is paid on more than one line: {string.Join(", ", duplicated)}"));
            }
        }
    }
}
