/*
 * Turns a request into a response for a company file given both as IApiCompanyFile and as
 * ApiCompanyFile. Execute and ExecuteInternal share that signature, and RuntimeProperties exposes
 * a name-to-value dictionary.
 */
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Interfaces;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IOperationHelper<TRequest, TResponse>
    {
        TResponse Execute(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TRequest request);

        TResponse ExecuteInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, TRequest request);

        IDictionary<string, object> RuntimeProperties { get; }
    }
}
