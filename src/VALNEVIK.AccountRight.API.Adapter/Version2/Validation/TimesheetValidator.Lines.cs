using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class TimesheetValidator
    {
        /// <summary>Hours are kept to two decimal places.</summary>
        private const int HourDecimals = 2;

        /// <summary>
        /// The cast picks the (Timesheet, string) overload, which gives a null path. A null
        /// timesheet yields nothing.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateDateRange(Timesheet timesheet)
        {
            return ValidateDateRange(timesheet, (string)null);
        }

        /// <summary>Hours with more than two decimal places.</summary>
        public static IEnumerable<ValidationResult> ValidateHourPrecision(IEnumerable<decimal> hours, string pathFor)
        {
            // Decimal equality ignores scale, so 1.500 passes, while 1.255 rounds to 1.26 and
            // fails. Take(1) gives at most one error for the whole sequence.
            return hours.Where(h => decimal.Round(h, HourDecimals) != h)
                .Take(1)
                .Select(h => new ValidationResult(ValidationErrorCodes.TimesheetHoursPrecisionExceeded, pathFor, Severity.Error,
                    "'Hours' can have at most " + HourDecimals + " decimal places"));
        }

        /// <summary>The activity of a line, when it names one: an activity of the company file, and an active one.</summary>
        public static IEnumerable<ValidationResult> ValidateActivity(Guid? activityUid, Guid payrollCategoryUid, int? jobId, int lineIndex,
            Func<Guid, bool?> getActivityVisibility, Func<Guid, int?> getPayrollCategoryId, string pathFor)
        {
            var link = activityUid.HasValue ? new ActivityLink { UID = activityUid.Value } : null;
            // An activity the lookup knows has a visibility.
            Func<Guid, int?> known = uid => getActivityVisibility(uid).HasValue ? 1 : (int?)null;
            // The 1 only marks that the activity was found. ToArray lets Any run without
            // enumerating the results twice. The active check runs only when the activity exists,
            // so an unknown activity gets one error, not two.
            var missing = ActivityLinkValidator.ValidateNonNullLinkedEntityExists(link, known, pathFor).ToArray();
            return missing.Any() ? missing : ActivityLinkValidator.ValidateNonNullLinkedEntityIsActive(link, getActivityVisibility, pathFor);
        }
    }
}
