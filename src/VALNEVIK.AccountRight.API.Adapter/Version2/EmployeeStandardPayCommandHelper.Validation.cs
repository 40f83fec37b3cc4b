/*
 * Validates one line of an employee's standard pay, yielding an error for each rule the line
 * breaks.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeeStandardPayCommandHelper
    {
        /// <summary>The checks of one line of the standard pay: it names a payroll category, and its hours and amount are not negative.</summary>
        private IEnumerable<ValidationResult> bcp(Contracts.EmployeePayrollDetailsLine line, int index)
        {
            var path = $"{nameof(Contracts.EmployeeStandardPay.PayrollCategories)}[{index}]";
            // A null line is reported the same way as a line without a category.
            if (line?.PayrollCategory == null)
            {
                yield return new ValidationResult(ValidationErrorCodes.Required, path + "." + nameof(Contracts.EmployeePayrollDetailsLine.PayrollCategory));
                // Without a category the line yields only the Required error, and its hours and
                // amount are not checked.
                yield break;
            }

            // Zero passes; only negatives fail. The hours and amount checks are independent, so
            // one line can yield two errors.
            if (line.Hours < 0)
            {
                yield return new ValidationResult(ValidationErrorCodes.ValueOutOfRange, path + "." + nameof(Contracts.EmployeePayrollDetailsLine.Hours));
            }

            if (line.Amount < 0)
            {
                yield return new ValidationResult(ValidationErrorCodes.ValueOutOfRange, path + "." + nameof(Contracts.EmployeePayrollDetailsLine.Amount));
            }
        }
    }
}
