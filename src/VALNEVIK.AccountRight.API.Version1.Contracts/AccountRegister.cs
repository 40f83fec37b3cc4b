using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// The activity and adjustments of an account in one month of a financial year.
    /// </summary>
    public class AccountRegister : IEntity<string>
    {
        public string Id { get; set; }

        public long RowVersion { get; set; }

        public string AccountId { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public decimal Activity { get; set; }

        public decimal Adjustment { get; set; }

        public decimal YearEndActivity { get; set; }

        public decimal YearEndAdjustment { get; set; }
    }
}
