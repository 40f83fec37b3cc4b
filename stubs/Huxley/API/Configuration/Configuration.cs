// Stand-in for Huxley's product configuration: the compliance region and product of a company file.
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
        NewZealand = NZ,
        AUSTRALIAN = AU
    }

    /// <summary>The AccountRight product a company file is for (the FileProfile row's ProductCode, by name; none: 0).</summary>
    public enum ProductCode
    {
        AccRLiveBasic = 1,
        AccRLiveStandard = 2,
        AccRLivePractice = 3,
        AccRLiveAccountant = 4,

        /// <summary>AccountRight Plus (the product payroll reports are for).</summary>
        ARP = 5,

        /// <summary>The communication (e-reporting) add-on.</summary>
        ER = 6
    }

    public interface IProductProfile
    {
        ComplianceRegion ComplianceRegion { get; }

        ProductCode ProductCode { get; }
    }
}
