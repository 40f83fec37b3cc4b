/*
 * Wraps a Huxley company file for the API. It logs a user in, records the session id and the
 * permission strings derived from the user's roles, and hands out services bound to the file. The
 * connection string, multi-currency flag and local currency code are looked up on first read and
 * cached in private fields. Dispose releases the wrapped file and clears the reference. The
 * extension class turns an IApiCompanyFile into this concrete type before running an operation on
 * it, and fails at once on null or on another implementation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.CloudContext;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;
using VALNEVIK.Huxley.Services.API.Entities;
using AR.Common.Database;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class ApiCompanyFile : IApiCompanyFile3, IApiCompanyFile2, IApiCompanyFile, IRepositoryContext, IDisposable
    {
        private string _connectionString;

        private bool? _isMultiCurrencyFile;

        private string _localCurrencyCode;

        public ApiCompanyFile(ICompanyFile companyFile)
        {
            CompanyFile = companyFile ?? throw new ArgumentNullException();
        }

        public ICompanyFile CompanyFile { get; set; }

        /// <summary>
        /// Each login variant follows the same pattern: the session id is read back even when login
        /// fails, and on failure Permissions is replaced with an empty sequence so rights from an
        /// earlier login are not kept.
        /// </summary>
        public bool TryLogin(string username, string password, out Guid? sessionId)
        {
            var isAuthenticated = CompanyFile.Login(username, password);
            sessionId = SessionId;
            Permissions = isAuthenticated ? GetPermissions() : Enumerable.Empty<string>();
            return isAuthenticated;
        }

        public bool TryLoginWithMydot(string myDotUserName, out Guid? sessionId)
        {
            var isAuthenticated = CompanyFile.Login(myDotUserName);
            sessionId = SessionId;
            Permissions = isAuthenticated ? GetPermissions() : Enumerable.Empty<string>();
            return isAuthenticated;
        }

        public bool TrySystemUserLogin(string username, out Guid? sessionId)
        {
            var isAuthenticated = CompanyFile.LoginSystemUser(username);
            sessionId = SessionId;
            Permissions = isAuthenticated ? GetPermissions() : Enumerable.Empty<string>();
            return isAuthenticated;
        }

        public bool TryTpaUserLogin(string username, string password, out Guid? sessionId)
        {
            var isAuthenticated = CompanyFile.LoginTpaUser(username, password);
            sessionId = SessionId;
            Permissions = isAuthenticated ? GetPermissions() : Enumerable.Empty<string>();
            return isAuthenticated;
        }

        /// <summary>
        /// Builds permission strings from the current user's role entitlements. Every entitlement
        /// gives R_ plus its name, and one that is not read-only also gives W_ plus its name.
        /// Distinct removes repeats when roles share entitlements. Example: writable X and
        /// read-only Y give R_X, W_X and R_Y.
        /// </summary>
        internal IEnumerable<string> GetPermissions()
        {
            var roleService = this.CreateService<IRoleService>();
            var user = CompanyFile.CurrentUser;
            return
                roleService.GetEntitlementsForRoles(user.RoleIds)
                    .SelectMany(
                        e =>
                            (!e.IsReadOnly)
                                ? new[] {"R_" + e.SystemEntitlement, "W_" + e.SystemEntitlement}
                                : new[] {"R_" + e.SystemEntitlement})
                    .Distinct();
        }

        /// <summary>
        /// Reads the login session id through the internal interface; GetValueOrDefault turns an
        /// unset id into Guid.Empty instead of null.
        /// </summary>
        public Guid? SessionId => ((IIntCompanyFile)CompanyFile).LoginSessionId.GetValueOrDefault();

        /// <summary>
        /// Null until one of the login methods runs.
        /// </summary>
        public IEnumerable<string> Permissions { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public T CreateService<T>()
        {
            return CompanyFile.Application.CreateService<T>(CompanyFile);
        }

        public string ConnectionString
        {
            get
            {
                // Computed on first read and then cached, so later changes to the underlying
                // connection are not picked up.
                if (_connectionString == null)
                {
                    var cloudCompanyFile = CompanyFile as CloudCompanyFile;

                    if (cloudCompanyFile != null)
                    {
                        _connectionString = ((SqlAzureConnection)cloudCompanyFile.Connection).ConnectionString;
                    }
                    else
                    {
                        // For local files the data source and database name are joined as a file
                        // path and passed to the wrapper factory together with the
                        // SqlExpressAllowed setting.
                        var fullDatabaseName = Path.Combine(CompanyFile.Connection.DataSource, CompanyFile.Connection.Database);
                        var dbFileWrapper = DbFileWrapperFactory.CreateDbFileWrapper(CompanyFile.Application.ConfigurationSettings.SqlExpressAllowed, fullDatabaseName);
                        _connectionString = dbFileWrapper.GetConnectionString();
                    }
                }
                return _connectionString;
            }
        }

        public bool IsCloudCompanyFile => CompanyFile is CloudCompanyFile;

        public bool IsMultiCurrencyFile
        {
            get
            {
                // The nullable field caches both true and false, so the preferences service is
                // queried at most once per instance.
                if (_isMultiCurrencyFile != null)
                {
                    return _isMultiCurrencyFile.Value;
                }

                var service = this.CreateService<ICompanyPreferencesService>();
                var companyPreferences = (ISAPICompanyPreferences)service.GetPreferences();
                _isMultiCurrencyFile = ((IIntCompanyPreferences)companyPreferences).UseMultiCurrency;

                return _isMultiCurrencyFile.Value;
            }
        }

        public string LocalCurrencyCode
        {
            get
            {
                // Only a non-null code is cached; if the settings yield null, the settings service
                // is called again on every read.
                if (_localCurrencyCode == null)
                {
                    var service = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
                    var companySettings = service.GetSettings();

                    _localCurrencyCode = ((IIntCompanySettings)companySettings).LocalCurrencyFormat.CurrencyCode;
                }
                return _localCurrencyCode;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clearing CompanyFile after disposing it makes later Dispose calls do nothing.
            if (disposing && CompanyFile != null)
            {
                CompanyFile.Dispose();
                CompanyFile = null;
            }
        }
    }

    public static class ApiCompanyFileExtensions
    {
        public static void ExecuteOperation(this IApiCompanyFile companyFile, Action<ApiCompanyFile> operation)
        {
            var acrCompanyFile = companyFile.GetValidAccountRightCompanyFile();

            // invoke operation
            operation.Invoke(acrCompanyFile);
        }

        public static TResult ExecuteOperation<TResult>(this IApiCompanyFile companyFile, Func<ApiCompanyFile, TResult> operation)
        {
            var acrCompanyFile = companyFile.GetValidAccountRightCompanyFile();

            // invoke operation
            return operation.Invoke(acrCompanyFile);
        }

        /// <summary>
        /// Null throws ArgumentNullException, and any other IApiCompanyFile implementation throws
        /// ArgumentException, because the operations take the concrete type.
        /// </summary>
        private static ApiCompanyFile GetValidAccountRightCompanyFile(this IApiCompanyFile companyFile)
        {
            if (companyFile == null)
                throw new ArgumentNullException();

            var acrCompanyFile = companyFile as ApiCompanyFile;
            if (acrCompanyFile == null)
                throw new ArgumentException("companyFile is not ApiCompanyFile");

            return acrCompanyFile;
        }
    }
}
