using System;
using VALNEVIK.AccountRight.API.Adapter.Common;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// Runs a report's query parameter validators over the request's URI and throws a validation exception with what they
    /// find.
    /// </summary>
    public interface IQueryParameterValidationManager
    {
        void Validate(Uri originalRequestUri, ApiCompanyFile apiCompanyFile);
    }
}
