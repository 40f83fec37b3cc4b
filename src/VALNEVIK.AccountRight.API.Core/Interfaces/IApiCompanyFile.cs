using System;

namespace VALNEVIK.AccountRight.API.Core.Interfaces
{
    /// <summary>
    /// An open company file that the API reads and writes on behalf of a logged in user.
    /// </summary>
    public interface IApiCompanyFile : IDisposable
    {
        Guid? SessionId { get; }

        bool TryLogin(string username, string password, out Guid? sessionId);
    }

    public interface IApiCompanyFile2 : IApiCompanyFile
    {
    }

    public interface IApiCompanyFile3 : IApiCompanyFile2
    {
    }
}
