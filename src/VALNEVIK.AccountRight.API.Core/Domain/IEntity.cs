namespace VALNEVIK.AccountRight.API.Core.Domain
{
    /// <summary>
    /// An API resource identified by an id of type <typeparamref name="TId"/>.
    /// </summary>
    public interface IEntity<TId>
    {
        TId Id { get; }
    }
}
