/*
 * Maps the company's payroll setup status flags to at most one Critical validation result with an
 * empty path, and returns nothing when the status is exactly Setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class PayrollSetupValidator
    {
        public static IEnumerable<ValidationResult> CheckPayrollSetupStatus(PayrollSetupStatus payrollStatus)
        {
            if (payrollStatus == PayrollSetupStatus.Setup)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            // The flags are tested in a fixed order and the first match wins, so a status that
            // carries both the tax table flag and the linked accounts flag reports only the tax
            // table error.
            if (payrollStatus.HasFlag(PayrollSetupStatus.PayrollTaxTableNotLoaded))
            {
                return new[] { new ValidationResult(ValidationErrorCodes.PayrollTaxTableNotLoaded, string.Empty, Severity.Critical, "Payroll tax table is not loaded on company file") };
            }
            if (payrollStatus.HasFlag(PayrollSetupStatus.StatutoryInformationNotSetup))
            {
                return new[] { new ValidationResult(ValidationErrorCodes.StatutoryInformationNotSetup, string.Empty, Severity.Critical, "General Payroll information not setup on company file") };
            }
            if (payrollStatus.HasFlag(PayrollSetupStatus.LinkedAccountsNotSetup))
            {
                return new[] { new ValidationResult(ValidationErrorCodes.LinkedAccountsNotSetup, string.Empty, Severity.Critical, "Payroll linked accounts not set on company file") };
            }

            // Any status other than Setup that carries none of the three tested flags throws
            // instead of returning a result.
            throw new NotImplementedException(string.Format("Unknown Huxley Enum: PayrollSetupStatus.{0}", payrollStatus));
        }
    }
}
