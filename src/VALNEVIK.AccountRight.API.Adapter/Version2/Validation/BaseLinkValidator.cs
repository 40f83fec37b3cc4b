/*
 * Reports AssociatedEntityNotFound when a non-null base link's UID has no id in the caller's
 * lookup. A null link yields no results.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using BaseLink = VALNEVIK.AccountRight.API.Version2.Contracts.BaseLink;


namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class BaseLinkValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullLinkedEntityExists(
            BaseLink link, Func<Guid, int?> getByUid, string fullPath)
        {
            // Because this is an iterator, getByUid runs only when the caller enumerates the
            // results, and at most once.
            if (link != null)
            {
                if (!getByUid(link.UID).HasValue)
                    yield return new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath,
                                               Severity.Error);
            }
            else
                yield break;
        }
    }
}
