/*
 * A contract for reading account budgets, either as an OData-filtered queryable over all financial
 * years or as the budget of one year.
 */
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Reads the account budgets of the financial years.
    /// </summary>
    public interface IAccountBudgetRepositoryQueryHelper
    {
        IQueryable<AccountBudget> GetRangeOperation(ApiCompanyFile file, string originalRequestUri, ODataQueryOptions oDataQueryOptions);

        /// <summary>
        /// The financial year is passed as a string, as it appears in the request.
        /// </summary>
        AccountBudget GetOperation(ApiCompanyFile file, string financialYear, string originalRequestUri);
    }
}
