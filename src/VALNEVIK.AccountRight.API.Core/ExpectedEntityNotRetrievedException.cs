using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;

namespace VALNEVIK.AccountRight.API.Core
{
    /// <summary>
    /// Raised when the data read for a request belongs to another entity than the one requested.
    /// </summary>
    public class ExpectedEntityNotRetrievedException : AccountRightApiBaseException
    {
        public ExpectedEntityNotRetrievedException(string message)
            : base(message)
        {
        }
    }
}
