/*
 * Reports AssociatedEntityNotFound for a category link whose UID cannot be resolved. The UID is
 * checked either through a dictionary built lazily or through an id lookup function. Both
 * overloads return their results immediately and share CreateNewCategoryNotFound for the one-error
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using CategoryLink = VALNEVIK.AccountRight.API.Version2.Contracts.CategoryLink;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class CategoryValidator
    {
        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCategoryExists(
            CategoryLink link, Lazy<IDictionary<Guid, ILookup>> lookup, string fullPath)
        {
            // The && short-circuits, so the lazy dictionary is built only when a link is present.
            if (link != null && !lookup.Value.ContainsKey(link.UID))
            {
                return CreateNewCategoryNotFound(fullPath);
            }
            else
            {
                return Enumerable.Empty<Core.Base.ValidationResult>();
            }
        }

        public static IEnumerable<Core.Base.ValidationResult> ValidateNonNullCategoryExists(
            CategoryLink link, Func<Guid, int?> GetCategoryID, string fullPath)
        {
            if (link != null)
            {
                // Only a null id counts as missing; any returned value, including zero, passes.
                if (!GetCategoryID(link.UID).HasValue)
                {
                    return CreateNewCategoryNotFound(fullPath);
                }
            }

            return Enumerable.Empty<Core.Base.ValidationResult>();
        }

        private static IEnumerable<Core.Base.ValidationResult> CreateNewCategoryNotFound(string fullPath)
        {
            return new[]
                       {
                           new Core.Base.ValidationResult(ValidationErrorCodes.AssociatedEntityNotFound, fullPath,
                               Severity.Error)
                       };
        }
    }
}
