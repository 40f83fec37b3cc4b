using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository that reads, saves (a new instance is created, a known one updated) and deletes, within an operation.
    /// </summary>
    public interface IRepository3<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        T Save(TCompanyFile companyFile, OperationContext context, T instance);

        void Delete(TCompanyFile companyFile, OperationContext context, TId id);
    }
}
