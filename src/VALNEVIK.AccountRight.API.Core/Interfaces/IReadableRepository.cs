/*
 * Reads resources of type T from a company file: a queryable range, or one by id, with or without
 * OData query options.
 */
using System.Linq;
using System.Web.Http.OData.Query;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface IReadableRepository<TCompanyFile, T, TId>
    {
        IQueryable<T> GetRange(TCompanyFile companyFile, ODataQueryOptions options = null);

        T Get(TCompanyFile companyFile, TId id, ODataQueryOptions options);

        T Get(TCompanyFile companyFile, TId id);
    }
}
