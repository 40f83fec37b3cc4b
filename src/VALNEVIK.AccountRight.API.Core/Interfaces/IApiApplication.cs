namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// The application hosting the company files that the API serves.
    /// </summary>
    public interface IApiApplication
    {
    }
}
