namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// A repository that reads resources and writes them by UID: a save inserts a resource without a UID and updates one with it.
    /// </summary>
    public interface IRepository2<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        T SaveByUid(TCompanyFile companyFile, T instance);

        void Delete(TCompanyFile companyFile, TId id);
    }
}
