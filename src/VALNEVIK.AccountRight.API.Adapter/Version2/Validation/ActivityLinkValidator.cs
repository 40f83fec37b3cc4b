/*
 * Checks an optional activity link against lookups the caller supplies, keyed by UID, and yields
 * at most one error per check. A null link yields nothing. Both methods are iterators, so the
 * lookups run only when the results are enumerated.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class ActivityLinkValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullLinkedEntityExists(
            ActivityLink link, Func<Guid, int?> getByUid, string fullPath)
        {
            if (link == null) yield break;

            // A null id from the lookup means the UID is unknown, which gives
            // AssociatedEntityNotFound.
            if (getByUid(link.UID) == null)
            {
                yield return
                    new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath,
                        Severity.Error);
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullLinkedEntityIsActive(
            ActivityLink link, Func<Guid, bool?> getByUid, string fullPath)
        {
            if (link == null) yield break;

            // An unknown UID (null) yields nothing here, so that case is left to the existence
            // check. The lookup is called again to read the flag, and false means inactive.
            if (getByUid(link.UID) != null)
            {
                var status = getByUid(link.UID);
                if (!status.GetValueOrDefault())
                {
                    yield return
                        new Core.Base.ValidationResult(ValidationErrorCodes.CustomerAssociatedActivityIsInactive,
                            fullPath,
                            Severity.Error);
                }
            }
        }
    }
}
