using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository of resources identified by UID whose writes take the request's operation context: a save inserts a
    /// resource that names no existing one and updates the one it names; both return the resource as saved.
    /// </summary>
    public interface IRepository3<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        T Save(TCompanyFile companyFile, OperationContext context, T instance);

        void Delete(TCompanyFile companyFile, OperationContext context, TId id);
    }
}
