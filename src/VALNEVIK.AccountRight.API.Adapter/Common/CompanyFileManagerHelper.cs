using System;
using System.Web.Http;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Security.Licensing;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Repositories;
using VALNEVIK.Huxley.CloudContext;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.SQL;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Adapter.Common.Cloud;
using VALNEVIK.AccountRight.API.Core.Utilities.Auditor;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Utilities.ServiceContext;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <inheritdoc />
    public class CompanyFileManagerHelper : ICompanyFileManagerHelper
    {
        private readonly IAuditor _auditor;

        public CompanyFileManagerHelper(IAuditor auditor)
        {
            _auditor = auditor;
        }

        /// <summary>
        /// Returns the Huxley SAPIFileProfile based upon the SAPIConnection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The file profile.</returns>
        public ISAPIFileProfile GetCompanyFileProfile(IConnection connection)
        {
            // The unit of work is disposed when this block exits, so the profile must be fully
            // read before it is returned.
            using (var uow = new UnitOfWorkProvider().GetUnitOfWork(connection, true))
            {
                var resultSAPIFileProfile = new FileProfileRepository().GetCompanyFileProfile(uow);

                return resultSAPIFileProfile;
            }
        }

        /// <summary>
        /// Creates a new instance of an ApiCompanyFile from a Huxley CompanyFile.
        /// </summary>
        /// <param name="huxleyCompanyFile">The Huxley CompanyFile instance.</param>
        /// <param name="context">CompanyFile Context (connecion credentials, session id).</param>
        /// <returns>A new instance of an ApiCompanyFile.</returns>
        public ApiCompanyFile CreateCompanyFileInstance(ICompanyFile huxleyCompanyFile, CompanyFileConnectionContext context)
        {
            // No session id means the credentials must be checked; an existing id is reused
            // instead. Either path yields null on failure.
            if (context.HuxleyLoginSessionId == null)
            {
                var acCompanyFile = CreateCompanyFileInstanceAndTryLogin(huxleyCompanyFile, context);
                if (acCompanyFile != null)
                {
                    return acCompanyFile;
                }
            }
            else
            {
                var acCompanyFile = CreateCompanyFileInstanceAndSetSession(huxleyCompanyFile, context.Username, context.HuxleyLoginSessionId.Value);
                if (acCompanyFile != null)
                {
                    return acCompanyFile;
                }
            }

            // Reached when login failed or the supplied session could not be found.
            return null;
        }

        /// <summary>
        /// Creates a new instance of an ApiCompanyFile from a Huxley CompanyFile.
        /// </summary>
        /// <param name="huxleyCompanyFile">The Huxley CompanyFile instance.</param>
        /// <param name="context">CompanyFile Context (connection credentials).</param>
        /// <returns>A new instance of an ApiCompanyFile.</returns>
        internal ApiCompanyFile CreateCompanyFileInstanceAndTryLogin(ICompanyFile huxleyCompanyFile, CompanyFileConnectionContext context)
        {
            var newApiCompanyFile = new ApiCompanyFile(huxleyCompanyFile);

            // TryLogin turns a HuxleySecurityException into false and audits every attempt, so
            // failure shows up here as null.
            if (!TryLogin(newApiCompanyFile, context))
            {
                return null;
            }

            return newApiCompanyFile;
        }

        /// <summary>
        /// Creates a new instance of an ApiCompanyFile from a Huxley CompanyFile.
        /// </summary>
        /// <param name="huxleyCompanyFile">The Huxley CompanyFile instance.</param>
        /// <param name="username">The login username.</param>
        /// <param name="sessionToken">The login session.</param>
        /// <returns>A new instance of an ApiCompanyFile.</returns>
        public ApiCompanyFile CreateCompanyFileInstanceAndSetSession(ICompanyFile huxleyCompanyFile, string username, Guid sessionToken)
        {
            // The session is checked before the ApiCompanyFile is built, so no instance is
            // returned for an unknown or empty session.
            if (!SetLoginSession(sessionToken, username, huxleyCompanyFile))
            {
                return null;
            }

            return new ApiCompanyFile(huxleyCompanyFile);
        }

        /// <summary>
        /// Creates a new instance of a Huxley CompanyFile.
        /// </summary>
        /// <param name="huxleyApplication">A valid Huxley Application instance.</param>
        /// <param name="connection">A valid Huxley connection instance.</param>
        /// <param name="dataFileGuid">The data file unique identifier.</param>
        /// <param name="userAuthenticationId">Optional parameter to be used in a Hosted API environment</param>
        /// <returns>A new instance of a Huxley CompanyFile</returns>
        public ICompanyFile CreateHuxleyCloudCompanyFileInstance(
            IApplication huxleyApplication,
            IConnection connection,
            Guid dataFileGuid,
            Guid? userAuthenticationId)
        {
            // GetCompanyFileProfile opens and disposes its own unit of work on the same connection
            // before the company file is built.
            return new CloudCompanyFile(
                    huxleyApplication,
                    connection,
                    GetCompanyFileProfile(connection),
                    dataFileGuid,
                    new CloudCompanyFileIoC(),
                    userAuthenticationId: userAuthenticationId);
        }

        /// <summary>
        /// Creates a new instance of a Huxley CompanyFile.
        /// </summary>
        /// <param name="huxleyApplication">A valid Huxley Application instance.</param>
        /// <param name="connection">A valid Huxley connection instance.</param>
        /// <returns>A new instance of a Huxley CompanyFile</returns>
        public ICompanyFile CreateHuxleyLocalCompanyFileInstance(IApplication huxleyApplication, IConnection connection)
        {
            return new CompanyFile(
                huxleyApplication,
                connection,
                new LocalServiceContext(),
                null,
                GetCompanyFileProfile(connection),
                null,
                null,
                default(UIAccessFlag),
                default(Guid?));
        }
        /// <summary>
        /// Tries to login to the Huxley CompanyFile instance - either using login credentials (username and password) or certificates.
        /// </summary>
        /// <param name="apiCompanyFile">The Huxley CompanyFile instance.</param>
        /// <param name="context">CompanyFile Context (connection credentials).</param>
        /// <returns><c>true</c> if login was successful; <c>false</c> otherwise.</returns>
        private bool TryLogin(ApiCompanyFile apiCompanyFile, CompanyFileConnectionContext context)
        {
            // The entry is built before any attempt so that the finally block can log every
            // outcome, success or failure.
            var auditEntry = new AuditEntry(context.GetPublishedCompanyFileId())
            {
                Credential = context.Username,
                MyDotUserId = context.GetMyDotUserId()
            };
            try
            {
                Guid? sessionId = null;
                var loggedIn = false;
                // Branch order matters. Granular scopes win first. System login needs both
                // IsSystem and either a certificate or an OAuth service token. Everything else
                // goes through MyDot, then username and password.
                if (context.HasGranularScopes)
                {
                    loggedIn = apiCompanyFile.TryTpaUserLogin(context.Username, context.Password, out sessionId);
                }
                else if (context.IsSystem && (context.IsCertificateUser || context.HasOAuthServiceToken))
                {
                    loggedIn = apiCompanyFile.TrySystemUserLogin(context.Username, out sessionId);
                }
                else
                {
                    if (!string.IsNullOrEmpty(context.MyDotUserName))
                    {
                        loggedIn = apiCompanyFile.TryLoginWithMydot(context.MyDotUserName, out sessionId);
                    }

                    // A failed MyDot login falls back to username and password. With no MyDot name
                    // set, this is the only attempt.
                    if (!loggedIn)
                    {
                        loggedIn = apiCompanyFile.TryLogin(context.Username, context.Password, out sessionId);
                    }
                }

                if (loggedIn)
                {
                    auditEntry.Event = AuditEvent.Success.ToString();
                    auditEntry.SessionId = sessionId;
                    return true;
                }
            }
            catch (HuxleySecurityException)
            {
                // Only security exceptions are caught. Any other exception propagates, but the
                // finally block still logs it as a failure.
                auditEntry.Event = AuditEvent.Failure.ToString();
            }
            finally
            {
                // Event is set only on success or on a security exception. A plain failed login or
                // an uncaught exception arrives here unset and is recorded as Failure.
                if (auditEntry.Event == null)
                    auditEntry.Event = AuditEvent.Failure.ToString();

                _auditor.Log(auditEntry);
            }

            return false;
        }

        private bool SetLoginSession(Guid sessionId, string username, ICompanyFile huxleyCompanyFile)
        {
            // The lookup is keyed on both the session id and the username.
            var huxleySession = huxleyCompanyFile.Application.CreateService<IUserService>(huxleyCompanyFile).GetLoginSession(sessionId, username);

            // An empty Guid is treated the same as no session.
            if (huxleySession == null || huxleySession.SessionId == Guid.Empty)
            {
                return false;
            }

            ((ISAPICompanyFile)huxleyCompanyFile).SetLoginSession(huxleySession);

            // This can throw HuxleySessionTimeoutException for a lapsed session. That exception
            // propagates instead of making this method return false.
            UpdateLoginSessionHeartBeat(huxleyCompanyFile, sessionId);
            return true;
        }

        private void UpdateLoginSessionHeartBeat(ICompanyFile companyFile, Guid loginSessionId)
        {
            var sessionInvalidated = false;
            try
            {
                // The return still runs the finally block, but sessionInvalidated is false there,
                // so nothing is thrown.
                if (loginSessionId == Guid.Empty)
                {
                    return;
                }

                using (var dbCon = ((ISAPIConnection)companyFile.Connection).GetNewConnection())
                {
                    var sessionExpiry = companyFile.Application.ConfigurationSettings.LoginSessionExpiryInterval;

                    // A false result from Update is treated as the session having been
                    // invalidated.
                    sessionInvalidated = !new SessionLastAccessedUpdater().Update(dbCon, loginSessionId, sessionExpiry);
                }
            }
            catch (Exception)
            {
                // ignore exception
            }
            finally
            {
                // Connection or update errors are swallowed and leave this flag false. The throw
                // sits in finally, so the catch above cannot swallow it.
                if (sessionInvalidated)
                {
                    throw new HuxleySessionTimeoutException();
                }
            }
        }
    }
}
