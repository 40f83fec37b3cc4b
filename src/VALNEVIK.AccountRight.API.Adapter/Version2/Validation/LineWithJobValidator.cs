using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// The rule of a line's job: a line may name no job, and a job it names must exist.
    /// </summary>
    public static class LineWithJobValidator
    {
        public static IEnumerable<ValidationResult> ValidateExistingJobLink(JobLink job, Lazy<IDictionary<Guid, ILookup>> jobsLookup, string fullPath)
        {
            // The job's Id is returned. A missing key gives null, which the overload below
            // reports.
            return ValidateExistingJobLink(job, uid => jobsLookup.Value.ContainsKey(uid) ? (int?)jobsLookup.Value[uid].Id : null, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateExistingJobLink(JobLink job, Func<Guid, int?> getJobId, string fullPath)
        {
            // A null job gives no error. Only a given job whose UID yields no id fails.
            return job != null && getJobId(job.UID) == null
                ? new[] { new ValidationResult(ValidationErrorCodes.JobFromUIDNotFoundId, fullPath) }
                : Enumerable.Empty<ValidationResult>();
        }
    }
}
