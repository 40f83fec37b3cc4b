namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// Marks an exception raised because the resource changed since the caller read it.
    /// </summary>
    public interface IDataChangedConflictException
    {
    }
}
