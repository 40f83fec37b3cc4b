/*
 * Checks that an item link, when present, points to a UID held in a lookup keyed by item UID. It
 * returns either one LinkNotFound result or an empty sequence. The Lazy overload forces the
 * lookup's value and passes it to the dictionary overload.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class ItemValidator
    {
        public static IEnumerable<ValidationResult> ValidateNonNullItemExists(ItemLink link, Lazy<IDictionary<Guid, IItemLookup>> lookup, string fullPath)
        {
            return ValidateNonNullItemExists(link, lookup.Value, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullItemExists(ItemLink link, IDictionary<Guid, IItemLookup> lookup, string fullPath)
        {
            // A null link passes without touching the lookup.
            if (link != null && !lookup.ContainsKey(link.UID))
            {
                return new[] { new ValidationResult(ValidationErrorCodes.LinkNotFound, fullPath) };
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}
