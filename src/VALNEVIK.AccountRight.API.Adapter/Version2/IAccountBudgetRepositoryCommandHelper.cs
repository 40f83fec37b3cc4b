using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Sets the account budgets of a financial year.
    /// </summary>
    public interface IAccountBudgetRepositoryCommandHelper
    {
        /// <summary>
        /// The request carries one financial year's budget, and the saved AccountBudget is
        /// returned.
        /// </summary>
        AccountBudget UpdateOperation(ApiCompanyFile companyFile, AccountBudget request, OperationContext operationContext);
    }
}
