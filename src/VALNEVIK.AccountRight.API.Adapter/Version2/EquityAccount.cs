using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Holds a simplified version of an account where all fields are public
    /// This limits it to be only for internal use but will allow the internals to be mocked.
    /// </summary>
    public class EquityAccount : IHaveProfitSplit
    {
        public int AccountRecordId { get; set; }

        public decimal CurrentBalance { get; set; }

        /// <summary>
        /// Nullable because an account may have no parent.
        /// </summary>
        public int? ParentAccountRecordId { get; set; }

        /// <summary>
        /// Flags the current earnings account, kept separate from retained earnings.
        /// </summary>
        public bool IsCurrentEarnings { get; set; }

        /// <summary>
        /// Track if the account being checked is the RE account.
        /// When this is true we will need to add profit split amounts.
        /// </summary>
        public bool IsRetainedEarnings { get; set; }
    }
}
