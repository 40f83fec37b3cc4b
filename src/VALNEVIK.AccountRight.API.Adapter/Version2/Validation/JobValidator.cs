/*
 * Checks job links for existence and for not being header jobs, returning one result or an empty
 * sequence. The Lazy and dictionary overloads both reduce to the delegate overload. The dictionary
 * one turns its lookup into a UID-to-Id function that gives null for unknown UIDs, so a missing
 * key is reported as LinkNotFound.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class JobValidator
    {
        public static IEnumerable<ValidationResult> ValidateNonNullJobExists(JobLink link, Lazy<IDictionary<Guid, ILookup>>lookup, string fullPath)
        {
            return ValidateNonNullJobExists(link, lookup.Value, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullJobExists(JobLink link, IDictionary<Guid, ILookup> lookup, string fullPath)
        {
            // The lambda is only invoked inside the delegate overload's non-null check, so
            // link.UID is read only when a link exists.
            return  ValidateNonNullJobExists(link, guid => !lookup.ContainsKey(link.UID) ?
                    null : (int?)lookup[link.UID].Id, 
                    fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullJobExists(JobLink link, Func<Guid, int?> getJobId, string fullPath)
        {
            if (link != null)
            {
                if (getJobId(link.UID) == null)
                {
                    return new[] { new ValidationResult(ValidationErrorCodes.LinkNotFound, fullPath) };
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateJobIsNonHeader(JobLink link,
            Func<Guid, bool?> getJobIsHeader, string fullPath)
        {
            // A null link and a null answer from getJobIsHeader both pass. Only a definite true
            // yields an error, and that error uses the ObjectNotFound code.
            if ((link == null ? (bool?)null : getJobIsHeader(link.UID)) == true)
            {
                return new[] {new ValidationResult(ValidationErrorCodes.ObjectNotFound, fullPath) };
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}
