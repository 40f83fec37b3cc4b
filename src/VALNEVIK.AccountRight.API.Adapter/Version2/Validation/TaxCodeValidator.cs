/*
 * Static checks on tax code links and on tax codes, each returning an empty sequence for a pass or
 * one result at the given member path. The link checks come in three overloads. Each passes a null
 * link and reports Invalid_Link for an unknown UID. One scans a lazily built map of tax codes, one
 * wraps a ready map so it can reuse that scan, and one asks a delegate for an id. A separate check
 * limits general journal tax codes to a single code type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;
using TaxCodeType = VALNEVIK.Huxley.API.Entities.TaxCodeType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class TaxCodeValidator
    {
        public static IEnumerable<ValidationResult> ValidateNonNullTaxCodeExists(TaxCodeLink link, Lazy<IDictionary<int, ITaxCode>> taxCodeKeysMap, string validatingMemberFullPath)
        {
            // Every map value is cast to ISAPITaxCode so its UID can be read, and reading the Lazy
            // value here builds the map even when link is null.
            var taxCodes = taxCodeKeysMap.Value.Values.Cast<ISAPITaxCode>();

            // SingleOrDefault scans all codes and throws if two of them share the link's UID; a
            // single match passes.
            if (link == null || taxCodes.SingleOrDefault(t => t.UID == link.UID) != null)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var currencyWasNotFoundError = new[] { new ValidationResult(ValidationErrorCodes.Invalid_Link, validatingMemberFullPath) }.AsEnumerable();
            return currencyWasNotFoundError;
        }

        /// <summary>
        /// Temporary implement for non Dynamic GeneralJournal endpoint to Use TaxCodeValidator easily without too much refactoring.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateNonNullTaxCodeExists(TaxCodeLink link, IDictionary<int, ITaxCode> taxCodeKeysMap, string validatingMemberFullPath)
        {
            return ValidateNonNullTaxCodeExists(link, new Lazy<IDictionary<int, ITaxCode>>(() => taxCodeKeysMap), validatingMemberFullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullTaxCodeExists(TaxCodeLink link, Func<Guid, int?> GetTaxCodeID, string validatingMemberFullPath)
        {
            if (link != null)
            {
                // A null id from GetTaxCodeID is treated as an unknown UID.
                if (GetTaxCodeID(link.UID) == null)
                {
                    var payrollCategoryWasNotFoundError = new[] { new ValidationResult(ValidationErrorCodes.Invalid_Link, validatingMemberFullPath) }
                        .AsEnumerable();
                    return payrollCategoryWasNotFoundError;
                }
            }

            return Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateAcceptedTaxCodeForGeneralJournal(ITaxCode taxCode, string validatingMemberFullPath)
        {
            // A null taxCode makes the compared value null, so Equals returns false and the code
            // is rejected in the same way as any other code type.
            if (TaxCodeType.GST_HST_QST_PST.Equals(taxCode?.CodeType) == false)
            {
                var taxCodeAcceptedError = new[] {new ValidationResult(ValidationErrorCodes.TaxCode_is_not_acceptable, validatingMemberFullPath)}
                    .AsEnumerable();
                return taxCodeAcceptedError;
            }

            return Enumerable.Empty<ValidationResult>();
        }
    }
}
