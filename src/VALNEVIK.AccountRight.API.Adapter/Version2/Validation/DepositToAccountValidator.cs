/*
 * Checks where a deposit is directed. A deposit to an account needs the given account link to
 * resolve to an ID. A deposit to undeposited funds needs the undeposited funds linked account to
 * be set and, if an account is also given, to match it. IDs come from caller delegates, and the
 * method returns a list with at most one error or an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class DepositToAccountValidator
    {
        public static IEnumerable<ValidationResult> Validate(IDepositToAccount apiEntity, Func<int?> getUndepositedFundsAccountID, Func<Guid, int?> getAccountID, string fullPath)
        {
            // The account lookup runs only when Account is present. Otherwise accountId stays
            // null, which is an error for DepositTo.Account but no constraint for
            // UndepositedFunds.
            int? accountId = apiEntity.Account != null ? getAccountID(apiEntity.Account.UID) : default(int?);
            switch (apiEntity.DepositTo)
            {
                case DepositTo.Account when accountId == null:
                    // The error path points at the UID property of the account link, under
                    // fullPath.
                    return new List<ValidationResult>
                    {
                        new ValidationResult(ValidationErrorCodes.InvalidURILink, JSonPath.PathCombine(fullPath, ObjectDescriber.GetName<AccountLink, Guid>(al => al.UID)))
                    };
                case DepositTo.UndepositedFunds:
                {
                    // The linked-account delegate is called only on this branch.
                    int? udfAccountId = getUndepositedFundsAccountID();
                    if (udfAccountId == null)
                    {
                        // The detail path here is the DepositTo property path alone, not prefixed
                        // by fullPath.
                        return new List<ValidationResult>
                        {
                            ValidationErrorCodes.NoUndepositLinkedAccountAssigned
                                .AsError().WithMessage("The Undeposited Funds linked account has not been set.")
                                .AndDetails(JSonPath.PathFor<IDepositToAccount, DepositTo>(a => a.DepositTo))
                                .WithSeverity(Severity.Error).AsResult()
                        };
                    }
                    // For example, linked account 12 with given account 15 is a mismatch. Matching
                    // IDs, or no account given, pass.
                    if (accountId != null && udfAccountId.Value != accountId.Value)
                    {
                        return new List<ValidationResult>
                        {
                            ValidationErrorCodes.DepositToAccountMismatch
                                .AsError().WithMessage("Account does NOT match with the Undeposited Funds linked account")
                                .AndDetails(fullPath).WithSeverity(Severity.Error).AsResult()
                        };
                    }
                    break;
                }
            }

            // Other DepositTo values, and an Account deposit whose ID resolved, reach here with no
            // error.
            return Enumerable.Empty<ValidationResult>();
        }
    }
}
