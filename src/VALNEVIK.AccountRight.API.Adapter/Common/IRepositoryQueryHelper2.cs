/*
 * A variant of the generic query helper for UID entities: GetApiEntities takes no OData options,
 * and GetApiEntity's id defaults to null.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public interface IRepositoryQueryHelper2<THuxleyLLBLEntity, TApiEntity> : IRepositoryQueryHelper
        where THuxleyLLBLEntity : IEntityCore
        where TApiEntity : class, IEntityUid
    {
        IQueryable<TApiEntity> GetApiEntities(ApiCompanyFile accountRightCompanyFile, IPredicate entityFilter = null);

        TApiEntity GetApiEntity(ApiCompanyFile accountRightCompanyFile, string id = null);
    }
}
