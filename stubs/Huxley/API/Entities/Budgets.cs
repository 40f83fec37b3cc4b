// Stand-in for Huxley's budget business objects: a job's budget on an account, and an account's budget for a month.
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface IJobBudget : IAggregateRoot
    {
        int JobId { get; }

        int AccountId { get; }

        Money Budget { get; }

        /// <summary>True until the budget is saved.</summary>
        bool IsNew { get; }
    }

    public interface IAccountBudget
    {
        int AccountId { get; }

        int Year { get; }

        int Month { get; }

        decimal Amount { get; set; }
    }
}
