// Stand-in for Huxley's feature toggle and company property services. Rows read:
//   FeatureToggle   {Feature, IsEnabled, ...}: the settings of a feature are the fields of its row (none: the feature is off)
//   CompanyProperty {Name (a KnownCompanyProperty name), Value}
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Features;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class FeatureToggleContainerService : IFeatureToggleContainerService
    {
        private readonly CompanyFile _companyFile;

        public FeatureToggleContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public IDictionary<string, object> GetFeatureSettings(FeatureToggleContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("FeatureToggle")
                    .FirstOrDefault(r => string.Equals(r.GetString("Feature"), container.Feature, StringComparison.OrdinalIgnoreCase));
                var settings = new Dictionary<string, object>();
                if (row != null)
                    foreach (var p in row.Properties().Where(p => p.Name != "Feature"))
                        settings[p.Name] = p.Value.ToObject<object>();
                return settings;
            }
        }
    }

    internal sealed class CompanyPropertyService : ICompanyPropertyService
    {
        private readonly CompanyFile _companyFile;

        public CompanyPropertyService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public ICompanyProperty GetProperty(KnownCompanyProperty property)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("CompanyProperty").FirstOrDefault(r => r.GetString("Name") == property.ToString());
                return row == null ? null : new CompanyPropertyBool(property, row.GetBool("Value"));
            }
        }

        private sealed class CompanyPropertyBool : ICompanyPropertyBool
        {
            public CompanyPropertyBool(KnownCompanyProperty property, bool value)
            {
                Property = property;
                Value = value;
            }

            public KnownCompanyProperty Property { get; }

            public bool Value { get; }
        }
    }
}
