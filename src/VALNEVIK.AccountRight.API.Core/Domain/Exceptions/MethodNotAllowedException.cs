using System;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Core.Domain.Exceptions
{
    /// <summary>
    /// Raised when a request asks for an operation that the resource in its present state does not allow.
    /// </summary>
    public class MethodNotAllowedException : Exception
    {
        public const string MethodNotAllowedName = "MethodNotAllowed";

        public MethodNotAllowedException(MethodNotAllowedErrorCode errorCode)
            : base($"Method not allowed: {errorCode}")
        {
            ErrorCode = errorCode;
            Error = Error.CreateError((int)errorCode, MethodNotAllowedName, errorCode.ToString());
        }

        public MethodNotAllowedErrorCode ErrorCode { get; }

        public Error Error { get; }
    }
}
