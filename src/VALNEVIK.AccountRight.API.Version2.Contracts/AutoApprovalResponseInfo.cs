namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The auto approval of one bank feed: the transactions approved, the time it took, or what went wrong.
    /// </summary>
    public class AutoApprovalResponseInfo
    {
        public string BankFeedTranslatorAccountId { get; set; }

        public int NumberOfApprovedTransactions { get; set; }

        public double TimeElapsedInMs { get; set; }

        public AutoApprovalResponseExceptionInfo AutoApprovalExceptionInfo { get; set; }
    }
}
