using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository of resources identified by UID that saves an instance (inserted when its UID names no resource,
    /// updated otherwise) and deletes by id.
    /// </summary>
    public interface IRepository3<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        /// <summary>Inserts or updates the instance; returns the resource as saved.</summary>
        T Save(TCompanyFile companyFile, OperationContext context, T instance);

        void Delete(TCompanyFile companyFile, OperationContext context, TId id);
    }
}
