namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What went wrong in the auto approval of a bank feed: the message and the code of the error.
    /// </summary>
    public class AutoApprovalResponseExceptionInfo
    {
        public AutoApprovalResponseExceptionInfo(string message, string exceptionCode)
        {
            Message = message;
            ExceptionCode = exceptionCode;
        }

        public string Message { get; }

        public string ExceptionCode { get; }
    }
}
