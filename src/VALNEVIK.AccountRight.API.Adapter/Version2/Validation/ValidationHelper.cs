/*
 * Checks one supplier payment line on its own and yields a result for each applied amount that is
 * negative.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// The checks of a supplier payment's line on its own: the amounts applied cannot be negative.
    /// </summary>
    public static class ValidationHelper
    {
        public static IEnumerable<ValidationResult> ValidateLine(SupplierPaymentLine line, int index)
        {
            // A null line yields no result at all.
            if (line == null)
            {
                yield break;
            }

            // Zero passes. The two checks are independent, so a line with both amounts negative
            // yields two results, each at its own member's path.
            if (line.AmountApplied < 0m)
            {
                yield return new ValidationResult(ValidationErrorCodes.InvalidAmountApplied,
                    R<SupplierPayment>.N(p => p.Lines, index).PathCombine(nameof(SupplierPaymentLine.AmountApplied)), Severity.Error);
            }

            if (line.AmountAppliedForeign < 0m)
            {
                yield return new ValidationResult(ValidationErrorCodes.InvalidAmountApplied,
                    R<SupplierPayment>.N(p => p.Lines, index).PathCombine(nameof(SupplierPaymentLine.AmountAppliedForeign)), Severity.Error);
            }
        }
    }
}
