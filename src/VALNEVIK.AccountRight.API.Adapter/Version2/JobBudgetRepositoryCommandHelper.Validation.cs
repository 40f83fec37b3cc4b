/*
 * Validates one job budget line. Its account goes through three account checks, and their failures
 * are joined into one sequence tagged with the line's position in the request.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class JobBudgetRepositoryCommandHelper
    {
        /// <summary>
        /// A budget's account must exist and be a detail profit and loss account.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateAccountBudget(JobAccountBudget budget, int index)
        {
            // For example, index 2 gives "Budgets[2].Account.UID", the path that every failure of
            // this line points to.
            var path = $"Budgets[{index}].Account.UID";
            return AccountValidator.ValidateNonNullAccountExists(budget.Account, AccountIsHeader, path)
                .Concat(AccountValidator.ValidateAccountIsNonHeader(budget.Account, CheckIfAccountIsHeader, path))
                .Concat(AccountValidator.ValidateAccountIsNonBalanceSheetAcct(budget.Account, AccountTypeId, path));
        }
    }
}
