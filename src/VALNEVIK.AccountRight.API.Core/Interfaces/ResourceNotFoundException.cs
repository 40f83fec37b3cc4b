using System;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// Raised when a request names a resource that the company file does not hold.
    /// </summary>
    public class ResourceNotFoundException : Exception
    {
        public const string ResourceNotFoundName = "ResourceNotFound";

        public ResourceNotFoundException(ResourceNotFoundErrorCode errorCode)
            : base($"Resource not found: {errorCode}")
        {
            ErrorCode = errorCode;
            Error = Error.CreateError((int)errorCode, ResourceNotFoundName, errorCode.ToString());
        }

        public ResourceNotFoundErrorCode ErrorCode { get; }

        public Error Error { get; }
    }
}
