/*
 * Opens cloud company files for the API. It builds a SQL Azure connection, asks the helper for a
 * Huxley cloud company file, checks that file against the application's configured feature set
 * mask, and then has the helper wrap it as an ApiCompanyFile. If the feature check fails, both the
 * file and the connection are disposed. If wrapping throws, the Huxley file is disposed and the
 * exception rethrown. An entitlement marked active in the context makes the opened file
 * read-writable.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Interfaces.DTOs;
using VALNEVIK.AccountRight.API.Core.Utilities.Auditor;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile;
using VALNEVIK.Huxley.CloudContext;
using VALNEVIK.Huxley.DataAccessLayer.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.VersionIndependent.Utilities.ErrorManagement;
using ConfigurationHelper = VALNEVIK.Huxley.BusinessLayer.Framework.Utilities.ConfigurationHelper;
using SqlAzureConnection = AR.Common.Database.SqlAzureConnection;


namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    public class CompanyFileInstantiatorCloud : ICompanyFileInstantiator
    {
		private readonly ApiCloudApplication _application;
        private readonly ICompanyFileManagerHelper _helper;
	    private readonly IApiRequestLogWriter _logWriter;
		public CompanyFileInstantiatorCloud(ApiCloudApplication application, IApiRequestLogWriter logWriter, IAuditor auditor)
            : this(application, new CompanyFileManagerHelper(auditor), logWriter)
        {
        }

        /// <summary>
        /// -1 marks the mask as not yet read; once set, the value is kept for the lifetime of the
        /// instance.
        /// </summary>
        private int _featureSetMask = -1;

        /// <summary>
        /// Lets callers supply their own helper; every dependency is required.
        /// </summary>
        internal CompanyFileInstantiatorCloud(ApiCloudApplication application, ICompanyFileManagerHelper helper, IApiRequestLogWriter logWriter)
        {
            if(application == null)
                throw new ArgumentNullException(nameof(application));
            if(helper == null)
                throw new ArgumentNullException(nameof(helper));
			if(logWriter == null)
				throw new ArgumentNullException(nameof(logWriter));

			_application = application;
            _helper = helper;
            _logWriter = logWriter;
        }

        public IApiCompanyFile CreateCompanyFileInstance(CompanyFileConnectionContext context)
        {
            var connectionString = context.ConnectionString;
            var dataFileGuid = context.DataFileGuid;
	        // An empty MyDotUserId is passed on as null instead of Guid.Empty.
	        var huxleyCompanyFile = CreateNewHuxleyCompanyFileInstance(connectionString, dataFileGuid, context.MyDotUserId == Guid.Empty ? (Guid?)null : context.MyDotUserId);
            if (huxleyCompanyFile == null)
                return null;

            try
            {
                var companyFile = _helper.CreateCompanyFileInstance(huxleyCompanyFile, context);
                if (companyFile == null)
                    return null;

                CheckAndResolveReactivatedEntitlementConflicts(context, companyFile);

                return companyFile;
            }
            catch (Exception)
            {
                _logWriter.LogWarning("Failed to login/set session on a company file instance. Now disposing...");
                huxleyCompanyFile.Dispose();
                throw;
            }
        }

        public int GetFeatureSetMask(Version version)
        {
            const string featureSetMaskKey = "FeatureSetMask";
            // The key is the prefix plus major.minor, so version 3.1 gives "FeatureSetMask3.1",
            // and the setting defaults to 0 when absent. The first read is kept for this instance,
            // so later calls with another version get the cached mask. A read that throws caches
            // 0.
            var keyName = $"{featureSetMaskKey}{version.Major}.{version.Minor}";
            try
            {
                if (_featureSetMask == -1)
                {
                    _featureSetMask = ConfigurationHelper.GetAppSettingStatic(keyName, 0);
                }
            }
            catch
            {
                _featureSetMask = 0;
            }
            return _featureSetMask;
        }

        internal ICompanyFile CreateNewHuxleyCompanyFileInstance(string connectionString, Guid dataFileGuid, Guid? userAuthenticationId)
        {
            SqlAzureConnection sqlAzureConnection = null;

            try
            {
                //create SqlAzure connection
                sqlAzureConnection = new SqlAzureConnection(connectionString, 3, 100);
                var htmlCompanyFile = _helper.CreateHuxleyCloudCompanyFileInstance(_application.HuxleyApplication, sqlAzureConnection, dataFileGuid, userAuthenticationId);

                // A usable file is returned with its connection kept. Otherwise the masks are
                // logged, the file is disposed and FeatureMismatchException is thrown, which the
                // catch below also handles by disposing the connection.
                var result = _application.HuxleyApplication.CompanyFileCanBeUsed(htmlCompanyFile, GetFeatureSetMask(_application.HuxleyApplication.Version));
                if (result.IsUsable)
                {
                    return htmlCompanyFile;
                }

                var message = $"Company File can not be used: ApplicationFeatureSetMask={result.ApplicationFeatureSetMask}, CompanyFileFeatureSetMask={result.CompanyFileFeatureSetMask}";
                _logWriter.LogWarning(message);
                htmlCompanyFile.Dispose();
                throw new FeatureMismatchException(message);
            }
            catch (Exception)
            {
                // Any failure after the connection was created, including the feature mismatch,
                // disposes the connection before rethrowing.
                sqlAzureConnection?.Dispose();
                throw;
            }
        }

        private static void CheckAndResolveReactivatedEntitlementConflicts(CompanyFileConnectionContext context, ApiCompanyFile companyFile)
        {
            // Null and false leave the file as the helper returned it; only true calls
            // MakeFileReadWritable.
            if (context.IsEntitlementActive != null)
            {
                if (context.IsEntitlementActive.Value)
                {
                    var s = companyFile.CreateService<ILicenceService>();
                    s.MakeFileReadWritable();
                }
            }
        }
    }
}
