using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// What a timesheet line needs for its hours to go into the employee's pending pay.
    /// </summary>
    public static class PendingPaymentValidator
    {
        /// <summary>
        /// The line (as a whole) goes into the pay only with a payroll category of the company file; the payroll category
        /// validator names the field at fault. The customer and job are the ids found for the line's links.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateCanImportTimesheet(Guid payrollCategoryUid, int? customerId, int? jobId, int lineIndex,
            Func<Guid, int?> getPayrollCategoryId, Func<Guid, int?> getCustomerId, Func<Guid, int?> getJobId, Func<Guid, bool?> getActivityVisibility)
        {
            // The lookup also runs for Guid.Empty, so a line with no category gets this error too
            // whenever the lookup has no id for the empty Guid.
            if (getPayrollCategoryId(payrollCategoryUid) == null)
            {
                // The path names the whole line rather than a field: lineIndex 2 gives "Lines[2]".
                yield return new ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, "Lines[" + lineIndex + "]",
                    Severity.Error, "The hours of a line without a payroll category of the company file cannot be paid");
            }
        }
    }
}
