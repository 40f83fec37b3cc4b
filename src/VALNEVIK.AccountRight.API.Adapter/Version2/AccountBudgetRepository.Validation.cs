/*
 * Per-line checks for an account budget request, each returning ValidationResults whose path names
 * the budget and, where relevant, its monthly entry. The account checks go through
 * AccountValidator with a lookup the caller supplies. The month, amount and fiscal-year checks are
 * arithmetic that InvalidUnless reports as InvalidValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class AccountBudgetRepositoryCommandHelper
    {
        private static IEnumerable<ValidationResult> ValidateAccountExists(int line, AccountMonthlyBudget budget, Func<Guid, int?> getAccountId)
        {
            return AccountValidator.ValidateNonNullAccountExists(budget.Account, getAccountId, $"Budgets[{line}].Account.UID");
        }

        private static IEnumerable<ValidationResult> ValidateAccountIsNotHeader(int line, AccountMonthlyBudget budget, Func<Guid, bool?> getAccountIsHeader)
        {
            return AccountValidator.ValidateAccountIsNonHeader(budget.Account, getAccountIsHeader, $"Budgets[{line}].Account.UID");
        }

        /// <summary>
        /// The month must lie in the financial year asked for: from the month after its last month a year before, to its last month.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateMonthInCurrentFiscalYear(AccountBudget request, int line, MonthlyBudget budget, int line2, int lastFiscalMonth)
        {
            // Counting months as year*12+month lets the window cross a year boundary:
            // FinancialYear 2024 with lastFiscalMonth 6 gives last 24294, so months 24283 (July
            // 2023) to 24294 (June 2024) pass. A Month of 13 folds into January of the next year
            // here, so the range needs its own check in ValidateMonthIsValid.
            var month = budget.Year * 12 + budget.Month;
            var last = request.FinancialYear * 12 + lastFiscalMonth;
            // The failure is reported on the Year field even when Month put the date outside the
            // window.
            return InvalidUnless(month > last - 12 && month <= last, $"Budgets[{line}].MonthlyBudgets[{line2}].Year");
        }

        /// <summary>
        /// An amount is in whole cents.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateAmountIsValid(int line, MonthlyBudget budget, int line2)
        {
            // Decimal equality ignores trailing zeros, so 12.30 passes, while 12.345 rounds to
            // 12.34 and is rejected.
            return InvalidUnless(decimal.Round(budget.Amount, 2) == budget.Amount, $"Budgets[{line}].MonthlyBudgets[{line2}].Amount");
        }

        private static IEnumerable<ValidationResult> ValidateMonthIsValid(int line, MonthlyBudget budget, int line2)
        {
            return InvalidUnless(budget.Month >= 1 && budget.Month <= 12, $"Budgets[{line}].MonthlyBudgets[{line2}].Month");
        }

        private static IEnumerable<ValidationResult> InvalidUnless(bool isValid, string path)
        {
            // A passing check yields an empty sequence, so callers can concatenate results without
            // testing each one.
            return isValid ? Enumerable.Empty<ValidationResult>() : new[] { new ValidationResult(ValidationErrorCodes.InvalidValue, path) };
        }
    }
}
