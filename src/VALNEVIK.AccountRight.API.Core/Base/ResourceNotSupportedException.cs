using System;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Raised when a request asks for a resource, or a form of it, that the API does not serve.
    /// </summary>
    public class ResourceNotSupportedException : Exception
    {
        public ResourceNotSupportedException()
            : base("The resource is not supported.")
        {
        }
    }
}
