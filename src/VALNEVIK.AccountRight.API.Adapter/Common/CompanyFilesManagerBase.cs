using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using VALNEVIK.AccountRight.API.Adapter.Common.Cloud;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Cache;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.ApplicationServices;
using VALNEVIK.Huxley.CloudContext;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// Builds company file instances. Each login's connection context is cached under a hash of its
    /// credentials, so later requests can reuse the session instead of logging in again.
    /// </summary>
    public abstract class CompanyFilesManagerBase
    {
        protected readonly ICompanyFileManagerHelper Helper;
        protected readonly IApiRequestLogWriter LogWriter;
        protected ICache<CompanyFileConnectionContext> TokenAuthenticationContextCache;

        /// <summary>
        /// Creates a new Huxley CompanyFile instance using the connection string.
        /// </summary>
        /// <param name="connectionString">The connection string to the Huxley CompanyFile (.NSF) database.</param>
        /// <returns>a valid Huxley CompanyFile instance.</returns>
        public abstract ICompanyFile CreateNewHuxleyCompanyFileInstance(string connectionString);

        /// <summary>
        /// Gets the company file connection context for a CompanyFile (i.e. credentials and other properties, but not the connection itself which is a separate object and would be more expensive to cache). The CompanyFile and the results of the Huxley Login would then be recreated from this connection context.
        /// </summary>
        /// <param name="dataFileGuid">The data file GUID.</param>
        /// <param name="username">The login username.</param>
        /// <param name="password">The password.</param>
        /// <param name="myDotUserId">The myDot user id.</param>
        /// <returns>The CompanyFile connection context.</returns>
        protected abstract CompanyFileConnectionContext GetCredentialsAuthenticationContext(
            Guid dataFileGuid, string username, string password, Guid? myDotUserId = default(Guid?));

        /// <summary>
        /// Creates a new CompanyFile instance using HuxleyLoginSessionId of connection context
        /// and a new connection instance.
        /// </summary>
        /// <param name="context">The company file connection context containing the cached Huxley session id.</param>
        /// <returns>A new CompanyFile instance.</returns>
        protected abstract IApiCompanyFile CreateCompanyFileInstanceAndSetSession(CompanyFileConnectionContext context);

        /// <summary>
        /// Creates a new CompanyFile instance.
        /// </summary>
        /// <param name="context">The company file connection context.</param>
        /// <returns>A new CompanyFile instance.</returns>
        protected abstract IApiCompanyFile CreateCompanyFileInstance(CompanyFileConnectionContext context);

        protected CompanyFilesManagerBase(ICompanyFileManagerHelper helper, ICache<CompanyFileConnectionContext> cache, IApiRequestLogWriter logWriter)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            if (logWriter == null)
            {
                throw new ArgumentNullException(nameof(logWriter));
            }

            Helper = helper;
            LogWriter = logWriter;
            TokenAuthenticationContextCache = cache;
        }

        /// <summary>
        /// Tries the cache first, then a fresh credentials login. Returns null when the credentials
        /// yield no context. A login whose instance has no session id is returned but not cached.
        /// </summary>
        public virtual IApiCompanyFile CreateCompanyFileInstance(Guid companyFileId, string username, string password, Guid? myDotUserId = default(Guid?))
        {
            var cacheKey = CreateCacheKey(companyFileId, username, password);

            var cachedAuthenticationContext = TokenAuthenticationContextCache.Get(cacheKey);

            if (cachedAuthenticationContext != null)
            {
                LogWriter.LogInformation(FormatLogMessage("Company File context has been retrieved from cache.", myDotUserId, companyFileId, username));

                // A failing cached context only logs a warning. The request then falls through to
                // a fresh login instead of failing.
                try
                {
                    var newCompanyFile = CreateCompanyFileInstanceAndSetSession(cachedAuthenticationContext);

                    if (newCompanyFile != null)
                    {
                        return newCompanyFile;
                    }
                }
                catch (Exception e)
                {
                    var logMessage = FormatLogMessage(
                        description: "Exception occured on using a cached context to create an instance of a company file.",
                        myDotUserId: myDotUserId,
                        companyFileId: companyFileId,
                        username: username,
                        exception: e);

                    LogWriter.LogWarning(logMessage);
                }
            }

            // Reached on a miss, a null instance or an exception, so the stale entry is dropped
            // before the new login and is not reused.
            TokenAuthenticationContextCache.Remove(cacheKey);

            var newAuthenticationContext = GetCredentialsAuthenticationContext(companyFileId, username, password, myDotUserId);

            if (newAuthenticationContext == null)
            {
                return null;
            }

            var newCompanyFileInstance = CreateCompanyFileInstance(newAuthenticationContext);

            if (newCompanyFileInstance != null)
            {
                var sessionId = newCompanyFileInstance.SessionId;

                // Only a context with a session id is worth caching, because the cached path
                // restores the session from HuxleyLoginSessionId.
                if (sessionId.HasValue)
                {
                    // Field-by-field copy of the new context with the login's session id; only
                    // these fields reach the cache.
                    var cacheValue = new CompanyFileConnectionContext()
                    {
                        CompanyFileId = newAuthenticationContext.CompanyFileId,
                        ConnectionString = newAuthenticationContext.ConnectionString,
                        DatabaseName = newAuthenticationContext.DatabaseName,
                        DataFileGuid = newAuthenticationContext.DataFileGuid,
                        MyDotUserId = newAuthenticationContext.MyDotUserId,
                        Username = newAuthenticationContext.Username,
                        HuxleyLoginSessionId = sessionId
                    };

                    // The entry expires after the file's login session expiry interval, so it
                    // lasts no longer than that interval. The cast throws InvalidCastException if
                    // the instance is not an ApiCompanyFile.
                    TokenAuthenticationContextCache.Set(cacheKey, cacheValue, ((ApiCompanyFile)newCompanyFileInstance).CompanyFile.Application.ConfigurationSettings.LoginSessionExpiryInterval);

                    LogWriter.LogInformation(FormatLogMessage("Company File ConnectionContext has been cached.", myDotUserId, companyFileId, username));
                }
            }

            return newCompanyFileInstance;
        }

        /// <summary>
        /// The key is the Base64 SHA-256 of id, username length, username and password, so no
        /// credential appears in it. The length prefix keeps splits apart: user "a:b" with password
        /// "c" hashes "id:3:a:b:c", while user "a" with password "b:c" hashes "id:1:a:b:c". A null
        /// and an empty username or password give the same key.
        /// </summary>
        private static string CreateCacheKey(Guid companyFileId, string username, string password)
        {
            var user = username ?? string.Empty;
            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes($"{companyFileId}:{user.Length}:{user}:{password ?? string.Empty}");
                return Convert.ToBase64String(sha.ComputeHash(bytes));
            }
        }

        private string FormatLogMessage(string description, Guid? myDotUserId = default(Guid?), Guid? companyFileId = default(Guid?), string username = null, Exception exception = null)
        {
            var exceptionMessage = exception == null ? string.Empty : $", Exception: {exception}";

            return $"{description}. MyDotUserId:{myDotUserId}, CompanyFileId: {companyFileId}, Username: {username}{exceptionMessage}.";
        }
    }
}
