using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// An operation whose state can also be read (one or a range) and updated.
    /// </summary>
    public interface IOperationRepositoryEx<TCompanyFile, TRequest, TResponse> : IOperationRepository<TCompanyFile, TRequest, TResponse>
    {
        TResponse Get(TCompanyFile companyFile, string id, string originalRequestUri = null);

        IQueryable<TResponse> GetRange(TCompanyFile companyFile, string originalRequestUri, ODataQueryOptions oDataQueryOptions = null);

        TResponse Update(TCompanyFile companyFile, TRequest request, OperationContext operationContext);
    }
}
