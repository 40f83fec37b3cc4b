using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class EmployeeStandardPayValidator
    {
        /// <summary>An entitlement the user enters hours of: its line is given, with hours and no amount.</summary>
        public static IEnumerable<ValidationResult> ValidatePayrollCategoryEntitlementLine(IPayrollCategoryLookup category, EmployeePayrollDetailsLine[] lines)
            => ValidateLine(category, lines, line => line.Amount.GetValueOrDefault() != 0 ? nameof(EmployeePayrollDetailsLine.Amount) : null, ValidationErrorCodes.PayrollCategoryAmountNotSettable);

        /// <summary>A category the user enters an amount of (a salary, a deduction or superannuation of an entered amount): its line is given, with no hours.</summary>
        public static IEnumerable<ValidationResult> ValidatePayrollCategorySettableFinancialLine(IPayrollCategoryLookup category, EmployeePayrollDetailsLine[] lines)
            => ValidateLine(category, lines, line => line.Hours.GetValueOrDefault() != 0 ? nameof(EmployeePayrollDetailsLine.Hours) : null, ValidationErrorCodes.PayrollCategoryHoursNotSettable);

        /// <summary>
        /// A category the pay treats as it is set up (tax, a calculated deduction, expense, superannuation or entitlement): its line
        /// is given, and a line marked calculated carries no amount.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidatePayrollCategoryFinancialLine(IPayrollCategoryLookup category, EmployeePayrollDetailsLine[] lines)
            => ValidateLine(category, lines, line => line.IsCalculated && line.Amount.HasValue ? nameof(EmployeePayrollDetailsLine.Amount) : null, ValidationErrorCodes.PayrollCategoryAmountNotSettable);

        /// <summary>The category's line is given, and the member the check names (if any) is not set on it.</summary>
        private static IEnumerable<ValidationResult> ValidateLine(IPayrollCategoryLookup category, EmployeePayrollDetailsLine[] lines,
            System.Func<EmployeePayrollDetailsLine, string> memberNotSettable, ValidationErrorCodes error)
        {
            // Throws NullReferenceException if category is null.
            var detailsLine = GetDetailsLine(lines, category.UID);
            if (detailsLine.Line == null)
            {
                // A missing line is reported as MissingPayrollCategory, not as this check's error.
                return ValidatePayrollCategoryProvided(null);
            }

            // The returned member name forms the path, for example "PayrollCategories[2].Amount".
            var member = memberNotSettable(detailsLine.Line);
            return member == null
                ? Enumerable.Empty<ValidationResult>()
                : new[] { new ValidationResult(error, $"{nameof(EmployeeStandardPay.PayrollCategories)}[{detailsLine.Index}].{member}") };
        }
    }
}
