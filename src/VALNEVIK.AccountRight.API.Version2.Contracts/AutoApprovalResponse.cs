using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The answer to an auto approval request: what was approved per bank feed, or that the company file does not auto approve.
    /// </summary>
    public class AutoApprovalResponse
    {
        /// <summary>
        /// True when the company file's preference turns bank feed auto approval off.
        /// </summary>
        public bool IsBankFeedsAutoApprovalPreferenceDisabled { get; set; }

        public IEnumerable<AutoApprovalResponseInfo> AutoApprovalResponseInfos { get; set; }
    }
}
