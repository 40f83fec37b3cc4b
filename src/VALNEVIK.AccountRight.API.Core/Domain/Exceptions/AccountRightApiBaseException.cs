using System;

namespace VALNEVIK.AccountRight.API.Core.Domain.Exceptions
{
    /// <summary>
    /// An error the API raises itself, passed on to the caller as it is.
    /// </summary>
    public abstract class AccountRightApiBaseException : Exception
    {
        protected AccountRightApiBaseException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An error the API did not expect (a server error), raised with the exception that caused it.
    /// </summary>
    public class AccountRightApiUnexpectedExceptionException : AccountRightApiBaseException
    {
        public AccountRightApiUnexpectedExceptionException(Exception innerException)
            : base("An unexpected error occurred: " + innerException.Message, innerException)
        {
        }
    }
}
