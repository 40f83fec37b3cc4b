// Stand-in for Huxley's feature toggle request and settings (VALNEVIK.Huxley.API.ApplicationServices.Container).
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>Names the feature whose settings are asked for.</summary>
    public class FeatureToggleContainer
    {
        public string Feature { get; set; }
    }

    /// <summary>The settings of a feature toggle; their names are the keys of the settings dictionary.</summary>
    public class FeatureToggle
    {
        public bool IsEnabled { get; set; }
    }
}
