using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository that reads resources and saves them within an operation: a save inserts a resource whose UID names none
    /// and updates the one it names; returns the resource as saved.
    /// </summary>
    public interface IRepository3<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        T Save(TCompanyFile companyFile, OperationContext context, T instance);

        void Delete(TCompanyFile companyFile, OperationContext context, TId id);
    }
}
