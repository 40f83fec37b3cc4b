using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to match and approve the new transactions of bank feeds, named by their bank feed translator account ids.
    /// </summary>
    public class AutoApproval
    {
        /// <summary>
        /// One id per bank feed whose new transactions are to be approved.
        /// </summary>
        public IEnumerable<string> BankFeedTranslatorAccountIds { get; set; }
    }
}
