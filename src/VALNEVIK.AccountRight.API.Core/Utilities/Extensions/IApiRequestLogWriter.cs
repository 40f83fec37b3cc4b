using System;
using NLog;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Extensions
{
    /// <summary>
    /// Writes the log of the API request being served; the API service supplies it.
    /// </summary>
    public interface IApiRequestLogWriter
    {
        IApiRequestContext ApiRequestContext { get; set; }

        void LogInformation(string message);

        void LogWarning(string message);

        void LogError(LogLevel logLevel, string message, Exception exception);
    }
}
