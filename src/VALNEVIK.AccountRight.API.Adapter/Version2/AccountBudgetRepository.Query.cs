/*
 * Builds two unfiltered projections for the account budget query helper. One gives the company's
 * current fiscal year and its last fiscal month, and the other gives every budget amount by
 * account, year and month. Each call returns a fresh DynamicQuery that the caller still has to
 * run.
 */
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class AccountBudgetRepositoryQueryHelper
    {
        private static DynamicQuery<AccountingPropertyDto> GetAccountingPropertiesQuery()
        {
            // There is no Where clause, so every AccountingProperty row is projected; a caller
            // that expects one row must pick it.
            return new QueryFactory().Create()
                .Select(() => new AccountingPropertyDto
                {
                    CurrentFiscalYear = AccountingPropertyFields.CurrentFiscalYear.ToValue<int>(),
                    LastFiscalMonth = AccountingPropertyFields.LastFiscalMonth.ToValue<int>()
                });
        }

        private static DynamicQuery<AccountBudgetDto> GetAccountBudgetsQuery()
        {
            return new QueryFactory().Create()
                .Select(() => new AccountBudgetDto
                {
                    AccountId = AccountBudgetFields.AccountId.ToValue<int>(),
                    Year = AccountBudgetFields.Year.ToValue<int>(),
                    Month = AccountBudgetFields.Month.ToValue<int>(),
                    Amount = AccountBudgetFields.Amount.ToValue<decimal>()
                });
        }
    }
}
