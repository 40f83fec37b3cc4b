// Stand-in for Huxley's job budget and account budget services.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface IJobBudgetService : IBusinessObjectService<IJobBudget>
    {
        IEnumerable<IJobBudget> GetJobBudgetsByJobId(int jobId);

        /// <summary>A new, unsaved budget of the job on the account.</summary>
        IJobBudget GetNewJobBudget(int jobId, int accountId);

        void InsertItems(IEnumerable<IJobBudget> items);

        void UpdateItems(IEnumerable<IJobBudget> items);

        void DeleteItems(IEnumerable<int> ids);
    }

    public interface IAccountBudgetService
    {
        /// <summary>The budget of every balance sheet (asset, liability, equity) detail account for each month of the range.</summary>
        IEnumerable<IAccountBudget> GetAllBalanceSheetItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth);

        /// <summary>The budget of every profit and loss detail account for each month of the range.</summary>
        IEnumerable<IAccountBudget> GetAllProfitAndLossItemsByDateRange(int fromYear, int fromMonth, int toYear, int toMonth);

        /// <summary>Saves the budgets' amounts.</summary>
        void Update(IEnumerable<IAccountBudget> budgets);
    }
}
