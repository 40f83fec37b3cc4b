/*
 * Declares the read side of a repository: a non-generic lookup from surrogate key to primary key,
 * and a generic extension that queries API entities.
 */
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Core.Domain;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IRepositoryQueryHelper
    {
        int? GetPrimaryKeyValue(ApiCompanyFile accountRightCompanyFile, string surrogateKey);
    }

    public interface IRepositoryQueryHelper<THuxleyLLBLEntity, TApiEntity> : IRepositoryQueryHelper
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntity<string>
    {
        /// <summary>
        /// Takes the request's OData query options and an optional LLBLGen predicate as the entity
        /// filter.
        /// </summary>
        IQueryable<TApiEntity> GetApiEntities(ApiCompanyFile accountRightCompanyFile, ODataQueryOptions options, IPredicate entityFilter = null);

        TApiEntity GetApiEntity(ApiCompanyFile accountRightCompanyFile, string id);
    }
}
