// Stand-in for Huxley's feature toggle service interface (VALNEVIK.Huxley.API.Services.Features).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.API.Services.Features
{
    public interface IFeatureToggleContainerService
    {
        /// <summary>The settings of the named feature, by setting name (for example "IsEnabled"); empty when the feature is unknown.</summary>
        IDictionary<string, object> GetFeatureSettings(FeatureToggleContainer container);
    }
}
