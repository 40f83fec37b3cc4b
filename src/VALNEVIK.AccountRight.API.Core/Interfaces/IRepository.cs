namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    public interface IRepository<TCompanyFile, T, TId> : IReadableRepository<TCompanyFile, T, TId>
    {
        /// <summary>
        /// Inserts the instance, or updates it when it names an existing resource; returns the resource as saved.
        /// </summary>
        T Save(TCompanyFile companyFile, T instance, TId id = default(TId));

        void Delete(TCompanyFile companyFile, TId id);
    }
}
