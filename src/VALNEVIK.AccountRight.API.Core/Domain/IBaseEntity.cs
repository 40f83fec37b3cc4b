namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// An API resource that knows whether the request that returned it created it.
    /// </summary>
    public interface IBaseEntity
    {
        bool IsNew { get; }

        void SetIsNew(bool isNew);
    }
}
