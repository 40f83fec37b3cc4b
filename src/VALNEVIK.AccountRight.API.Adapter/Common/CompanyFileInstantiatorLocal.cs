/*
 * Opens a local company file for the API and rejects it when its feature-set mask does not suit
 * the application's configured mask. A data source is resolved to database information, a
 * connection is opened, and the helper builds the company file on that connection.
 * CreateCompanyFileInstance builds on this by wrapping the opened file for a connection context.
 * Each path disposes what it opened before rethrowing on failure, and any failure while opening
 * drops a cached SQL CE connection so that a later call can connect afresh.
 */
#region

using System;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Auditor;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.VersionIndependent.Utilities.ErrorManagement;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class CompanyFileInstantiatorLocal : ICompanyFileInstantiator
    {
        private readonly ApiLocalApplication _application;
        private readonly ICompanyFileManagerHelper _helper;
        private readonly IApiRequestLogWriter _logWriter;

        /// <summary>
        /// Public construction always uses a CompanyFileManagerHelper with a NullAuditorStrategy;
        /// the protected overload lets a subclass supply its own helper.
        /// </summary>
        public CompanyFileInstantiatorLocal(ApiLocalApplication application, IApiRequestLogWriter logWriter)
            : this(application, new CompanyFileManagerHelper(new NullAuditorStrategy()), logWriter)
        { }

        /// <summary>
        /// All three dependencies are required, and a null one throws ArgumentNullException naming
        /// it.
        /// </summary>
        protected CompanyFileInstantiatorLocal(ApiLocalApplication application, ICompanyFileManagerHelper helper, IApiRequestLogWriter logWriter)
        {
            if (application == null)
                throw new ArgumentNullException("application");

            if (helper == null)
                throw new ArgumentNullException("helper");

            if (logWriter == null)
                throw new ArgumentNullException("logWriter");

            _application = application;
            _helper = helper;
            _logWriter = logWriter;
        }

        public ICompanyFile CreateNewHuxleyCompanyFileInstance(string dataSource)
        {
            var databaseInformation = DatabaseInformationHelper.GetDatabaseInformation(dataSource, _application.HuxleyApplication.ConfigurationSettings.SqlExpressAllowed);

            IConnection huxleyConnection = null;
            try
            {
                huxleyConnection = databaseInformation.CreateConnection();
                var companyFile = _helper.CreateHuxleyLocalCompanyFileInstance(_application.HuxleyApplication, huxleyConnection);

                // The mask comes from the SupportedFeatureSetMask app setting and falls back to
                // "0" when the setting is absent; int.Parse throws if the value is not a whole
                // number.
                var featureMask = ConfigurationHelper.GetAppSettingStatic<string>("SupportedFeatureSetMask", "0");

                var usabilityResult = _application.HuxleyApplication.CompanyFileCanBeUsed(companyFile, int.Parse(featureMask));
                if (usabilityResult.IsUsable)
                    return companyFile;

                var message = String.Format("Company File can not be used: ApplicationFeatureSetMask={0}, CompanyFileFeatureSetMask={1}", 
                    usabilityResult.ApplicationFeatureSetMask, usabilityResult.CompanyFileFeatureSetMask);
                _logWriter.LogWarning(message);
                // The file is disposed before throwing because the caller never receives it on
                // this path.
                companyFile.Dispose();
                throw new FeatureMismatchException(message);
            }
            catch
            {
                // if the connection to the database failed, we allow a new connection to try that again in the future
                var sqlCeConnection = huxleyConnection as SqlCeConnection;
                // This catch also runs for the FeatureMismatchException thrown above, so a feature
                // mismatch drops the cached connection as well.
                if (sqlCeConnection != null)
                    sqlCeConnection.RemoveCachedConnection();

                throw;
            }
            
        }

        public IApiCompanyFile CreateCompanyFileInstance(CompanyFileConnectionContext context)
        {
            var instance = CreateNewHuxleyCompanyFileInstance(context.DatabaseName);
            // A null instance is passed straight back rather than wrapped.
            if (instance == null)
                return null;

            try
            {
                return _helper.CreateCompanyFileInstance(instance, context);
            }
            catch (Exception)
            {
                _logWriter.LogWarning("Failed to login/set session on a company file instance. Now disposing...");
                // On success the caller owns the returned wrapper; on failure the Huxley instance
                // is disposed here, since nothing else holds it.
                instance.Dispose();
                throw;
            }
        }
    }
}
