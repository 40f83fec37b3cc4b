namespace VALNEVIK.AccountRight.API.Core.Interfaces.DTOs
{
    /// <summary>
    /// The API request being served, handed to repositories and log writers.
    /// </summary>
    public interface IApiRequestContext
    {
    }
}
