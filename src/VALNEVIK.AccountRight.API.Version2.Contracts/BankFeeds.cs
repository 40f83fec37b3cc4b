using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bank feed message: the transactions of a bank account that the bank feeds service delivers to a company file.
    /// </summary>
    public class BankFeeds
    {
        public string MessageId { get; set; }

        /// <summary>The company file the feed is consumed by (its data file GUID).</summary>
        public Guid ConsumptionId { get; set; }

        public string ConsumerId { get; set; }

        /// <summary>The feed (the bank feed account of the company file) the transactions belong to.</summary>
        public string FeedId { get; set; }

        /// <summary>
        /// The bank account the message reports, with its balance and the transactions to add to
        /// the company file.
        /// </summary>
        public BankFeedsAccount Account { get; set; }
    }
}
