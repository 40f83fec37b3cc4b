using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class PayrollCategoryValidator
    {
        /// <summary>A line names its payroll category.</summary>
        public static IEnumerable<ValidationResult> ValidateHasRequiredData(Guid payrollCategoryUid, Func<Guid, int?> getPayrollCategoryId, string fullPath)
        {
            // Only Guid.Empty counts as missing here. A non-empty UID that the company file does
            // not know is left to ValidateIsProcessable, so one line gets at most one of the two
            // errors.
            if (payrollCategoryUid == Guid.Empty)
            {
                yield return new ValidationResult(ValidationErrorCodes.RequiredFieldMissing, fullPath, Severity.Error, "'PayrollCategory' is required");
            }
        }

        /// <summary>The payroll category named is one of the company file's, so the hours can be paid with it.</summary>
        public static IEnumerable<ValidationResult> ValidateIsProcessable(Guid payrollCategoryUid, Func<Guid, int?> getPayrollCategoryId, string fullPath)
        {
            // Guid.Empty is skipped so that a line with no category reports only
            // RequiredFieldMissing, and not AssociatedEntityNotFound as well.
            if (payrollCategoryUid != Guid.Empty && getPayrollCategoryId(payrollCategoryUid) == null)
            {
                yield return new ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath, Severity.Error, "'PayrollCategory' was not found");
            }
        }
    }
}
