// Stand-in for Huxley's BAS link options service: how the company reports GST (the BASLinkOption row).
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface IBASLinkOptions
    {
        /// <summary>How often GST is reported; null when not set.</summary>
        BASGSTReportinFreq? GSTReportingFreq { get; }
    }

    public interface IBASLinkOptionsService
    {
        /// <summary>The options; null when the company file has none.</summary>
        IBASLinkOptions GetBASLinkOptions();
    }
}
