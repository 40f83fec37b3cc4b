/*
 * Validates an optional activity link against a dictionary of lookup entries keyed by UID. Each
 * check returns either an empty sequence or a one-error array, without iterating. One check
 * reports a missing activity; the other reports an activity whose lookup entry is not chargeable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class ActivityValidator
    {
        public static IEnumerable<ValidationResult> ValidateNonNullActivityExists(
            ActivityLink link, Lazy<IDictionary<Guid, ILookup>> lookup, string fullPath)
        {
            // Reading lookup.Value here builds the dictionary on every call, even when link is
            // null.
            return ValidateNonNullActivityExists(link, lookup.Value, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullActivityExists(
            ActivityLink link, IDictionary<Guid, ILookup> lookup, string fullPath)
        {
            return (link != null && !lookup.ContainsKey(link.UID))
                       ? new[] { new ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath, Severity.Error) }
                       : Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateActivityIsChargeable(
            ActivityLink link, IDictionary<Guid, ILookup> lookup, string fullPath)
        {
            // A missing UID yields nothing, so this check only adds to the existence check. The
            // entry is cast to ActivityLookup, so any other ILookup type stored under that UID
            // throws InvalidCastException.
            return (link != null && lookup.ContainsKey(link.UID))
                       ? (((ActivityLookup)lookup[link.UID]).Chargeable
                              ? Enumerable.Empty<ValidationResult>()
                              : new[] { new ValidationResult(ValidationErrorCodes.ActivityLinkMustBeChargeable, fullPath, Severity.Error) })
                       : Enumerable.Empty<ValidationResult>();
        }
    }
}
