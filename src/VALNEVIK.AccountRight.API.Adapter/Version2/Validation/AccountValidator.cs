/*
 * Static checks on account links in a request, each returning either an empty sequence or one
 * ValidationResult tagged with the caller's JSON path. The existence check has three overloads:
 * the lazy-dictionary form unwraps to the dictionary form, which turns key presence into the
 * nullable-id delegate that the first overload tests. The header and balance-sheet checks take
 * delegates, so the caller decides how account data is fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Classification = VALNEVIK.AccountRight.API.Version2.Contracts.Classification;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class AccountValidator
    {
        /// <summary>
        /// Classifications that ValidateAccountIsNonBalanceSheetAcct rejects.
        /// </summary>
        private static readonly Classification[] ClassificationList = {
            Classification.Asset,
            Classification.Liability,
            Classification.Equity
        };

        public static IEnumerable<ValidationResult> ValidateNonNullAccountExists(
            AccountLink link,
            Func<Guid, int?> getAccountId,
            string fullPath)
        {
            // A null link passes; only a non-null link whose UID resolves to null fails.
            return link != null && getAccountId(link.UID) == null
                 ? new[] { new ValidationResult(ValidationErrorCodes.XBRLValueNotFoundInSourceSystem, fullPath) }
                 : Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateNonNullAccountExists(
            AccountLink link,
            Lazy<IDictionary<Guid, ILookup>> accountsKeysMap,
            string fullPath)
        {
            // Reading Value builds the dictionary on first use, even when link is null.
            return ValidateNonNullAccountExists(link, accountsKeysMap.Value, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateNonNullAccountExists(
            AccountLink link,
            IDictionary<Guid, ILookup> accountsKeysMap,
            string fullPath)
        {
            return ValidateNonNullAccountExists(link, guid =>
            {
                // A missing key maps to null, which the delegate overload reports as not found; a
                // present key maps to 0, which passes.
                return !accountsKeysMap.ContainsKey(guid) ? null : (int?)0;
            }, fullPath);
        }

        public static IEnumerable<ValidationResult> ValidateAccountIsNonHeader(
            AccountLink link,
            Func<Guid, bool?> getAccountIsHeader,
            string fullPath)
        {
            // Only an explicit true fails; false or null passes.
            return link.Maybe(l => getAccountIsHeader(link.UID)) == true
                 ? new[] { new ValidationResult(ValidationErrorCodes.HeaderAccountsAreNotAllowed, fullPath) }
                 : Enumerable.Empty<ValidationResult>();
        }

        public static IEnumerable<ValidationResult> ValidateAccountIsNonBalanceSheetAcct(
            AccountLink link,
            Func<Guid, int?> getAccountType,
            string fullPath)
        {
            // A null link or unknown account gives null here.
            var accountType = link == null ? null : getAccountType(link.UID);
            // A null type becomes 0 before the cast, so a missing account fails only if 0 is one
            // of the listed Classification values.
            return ClassificationList.Contains((Classification)accountType
                .GetValueOrDefault())
                     ? new[] { new ValidationResult(ValidationErrorCodes.BalanceSheetAccountsAreNotAllowed, fullPath) }
                     : Enumerable.Empty<ValidationResult>();
        }
    }
}
