// Stand-in for Huxley's configuration helper: application settings (appSettings of the process's .config file).
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public static class ConfigurationHelper
    {
        /// <summary>The appSettings value of the key converted to T; the default when the key or the config file is missing.</summary>
        public static T GetAppSettingStatic<T>(string key, T defaultValue)
        {
            var value = ReadAppSetting(key);
            if (value == null)
                return defaultValue;
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }

        private static string ReadAppSetting(string key)
        {
            var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
                return null;

            return XDocument.Load(configFile).Root?
                .Elements("appSettings").Elements("add")
                .Where(e => (string)e.Attribute("key") == key)
                .Select(e => (string)e.Attribute("value"))
                .LastOrDefault();
        }
    }
}
