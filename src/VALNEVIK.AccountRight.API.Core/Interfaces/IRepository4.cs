using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository of resources identified by UID.
    /// </summary>
    public interface IRepository4<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        /// <summary>
        /// Inserts the instance, or updates the resource its UID names; returns the resource as saved when
        /// <paramref name="returnEntity"/> is set, otherwise the instance with its UID.
        /// </summary>
        T SaveByUid(TCompanyFile companyFile, T instance, bool returnEntity);

        void Delete(TCompanyFile companyFile, OperationContext context, TId id);
    }
}
