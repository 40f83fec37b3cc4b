// Stand-in for Huxley's product configuration: the compliance region of a company file.
namespace VALNEVIK.Huxley.API.Configuration
{
    /// <summary>The compliance region; callers use the short names, either case, and the long names.</summary>
    public enum ComplianceRegion
    {
        AU = 1,
        NZ = 2,
        au = AU,
        nz = NZ,
        Australia = AU,
        NewZealand = NZ
    }

    public interface IProductProfile
    {
        ComplianceRegion ComplianceRegion { get; }
    }
}
