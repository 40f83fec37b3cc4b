/*
 * Static checks of spend money lines. Each check returns an empty sequence when its rule holds, or
 * a single ValidationResult at the path it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// The rules of the lines of a cash payment (spend money): each names an existing account, and no two lines post to
    /// the same account and job.
    /// </summary>
    public static class CashPaymentLineValidator
    {
        /// <summary>
        /// The lookup is Lazy and is only read once the account is known to be non-null, so a
        /// missing link never loads the accounts.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateNonNullAccountExists(AccountLink account,
            Lazy<IDictionary<Guid, ILookup>> accountsLookup, string fullPath)
        {
            if (account == null)
            {
                return new[] { new ValidationResult(ValidationErrorCodes.CommonAccountLinkIsMandatory, fullPath) };
            }

            // Existence is judged only by the UID being a key of the lookup; the value it maps to
            // is not inspected.
            return accountsLookup.Value.ContainsKey(account.UID)
                ? Enumerable.Empty<ValidationResult>()
                : new[] { new ValidationResult(ValidationErrorCodes.AccountNotFound, fullPath) };
        }

        public static IEnumerable<ValidationResult> ValidateNonDuplicateAccountExists(IEnumerable<SpendMoneyTxnLine> lines, string fullPath)
        {
            // A null list counts as empty, and null lines or lines without an account are skipped.
            // Lines are grouped by account UID and job UID, where no job is a null key: two lines
            // to account A without a job repeat, but A with job J1 and A without a job do not.
            var repeated = (lines ?? Enumerable.Empty<SpendMoneyTxnLine>())
                .Where(l => l?.Account != null)
                .GroupBy(l => new { Account = l.Account.UID, Job = l.Job?.UID })
                .Any(g => g.Count() > 1);

            // However many groups repeat, only one result is returned, at the path of the lines as
            // a whole.
            return repeated
                ? new[] { new ValidationResult(ValidationErrorCodes.LineAccountAndJobRepeated, fullPath) }
                : Enumerable.Empty<ValidationResult>();
        }
    }
}
