// Stand-in for Huxley's application: its configuration settings, the services it creates for a company file, and
// whether a company file can be used.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Service.Factory;

namespace VALNEVIK.Huxley.Context
{
    public class Application : IApplication
    {
        private readonly IServiceFactoryManager _serviceFactoryManager;

        public Application(IServiceFactoryManager serviceFactoryManager)
            : this(serviceFactoryManager, new HuxleyConfigurationSettings())
        {
        }

        public Application(IServiceFactoryManager serviceFactoryManager, IHuxleyConfigurationSettings configurationSettings)
        {
            _serviceFactoryManager = serviceFactoryManager ?? throw new ArgumentNullException(nameof(serviceFactoryManager));
            ConfigurationSettings = configurationSettings ?? throw new ArgumentNullException(nameof(configurationSettings));
        }

        public IHuxleyConfigurationSettings ConfigurationSettings { get; }

        public T CreateService<T>(ICompanyFile companyFile)
        {
            if (companyFile == null)
                throw new ArgumentNullException(nameof(companyFile));
            return _serviceFactoryManager.CreateService<T>(companyFile);
        }

        /// <summary>Compares the features the company file needs (its FileProfile's FeatureSetMask) with the application's.</summary>
        /// <summary>The stand-in's own version.</summary>
        public Version Version => typeof(Application).Assembly.GetName().Version;

        public CompanyFileUsabilityResult CompanyFileCanBeUsed(ICompanyFile companyFile, int applicationFeatureSetMask)
        {
            var local = BusinessLayer.CompanyFile.Of(companyFile);
            return new CompanyFileUsabilityResult(applicationFeatureSetMask, local.FileProfile.FeatureSetMask);
        }
    }

    /// <summary>The application's settings: appSettings "SqlExpressAllowed" (false), "LoginSessionExpiryMinutes" (20),
    /// "ApplyODataPagingOnDbLevel" (true), "OnlineEmailQueueName" (OnlineEmail, the stand-in's in-process queue) and
    /// "OnlineEmailQueueCredentials" (none).</summary>
    public sealed class HuxleyConfigurationSettings : IHuxleyConfigurationSettings
    {
        public HuxleyConfigurationSettings()
        {
            SqlExpressAllowed = ConfigurationHelper.GetAppSettingStatic("SqlExpressAllowed", false);
            LoginSessionExpiryInterval = TimeSpan.FromMinutes(ConfigurationHelper.GetAppSettingStatic("LoginSessionExpiryMinutes", 20));
            ApplyODataPagingOnDbLevel = ConfigurationHelper.GetAppSettingStatic("ApplyODataPagingOnDbLevel", true);
            OnlineEmailQueueName = ConfigurationHelper.GetAppSettingStatic("OnlineEmailQueueName", "OnlineEmail");
            OnlineEmailQueueCredentails = ConfigurationHelper.GetAppSettingStatic<string>("OnlineEmailQueueCredentials", null);
        }

        public bool SqlExpressAllowed { get; set; }

        public TimeSpan LoginSessionExpiryInterval { get; set; }

        public bool ApplyODataPagingOnDbLevel { get; set; }

        public string OnlineEmailQueueName { get; set; }

        public string OnlineEmailQueueCredentails { get; set; }
    }
}
