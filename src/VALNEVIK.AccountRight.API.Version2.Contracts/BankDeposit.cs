using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bank deposit (a receive money transaction that deposits undeposited funds).
    /// </summary>
    public class BankDeposit
    {
        /// <summary>
        /// The deposit's UID; nullable, so a deposit may come without one.
        /// </summary>
        public Guid? UID { get; set; }

        public string EventId { get; set; }

        public string Memo { get; set; }
    }
}
