// Stand-in for Huxley's job budget and account budget business objects.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class JobBudgetObject : BusinessObjectBase, IJobBudget
    {
        public int JobId { get; set; }

        public int AccountId { get; set; }

        public Money Budget { get; set; } = new Money();

        public bool IsNew => Id == 0;
    }

    internal sealed class AccountBudgetObject : BusinessObjectBase, IAccountBudget
    {
        public int AccountId { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public decimal Amount { get; set; }
    }
}
