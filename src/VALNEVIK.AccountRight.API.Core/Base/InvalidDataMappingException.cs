using System;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Raised when company file data cannot be mapped to or from an API resource.
    /// </summary>
    public class InvalidDataMappingException : Exception
    {
        public InvalidDataMappingException(string message)
            : base(message)
        {
        }

        public InvalidDataMappingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
