/*
 * Three names each share AU's value 0 and NZ's value 1.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ComplianceRegion
    {
        AU,
        Australia = AU,
        AUS = AU,
        NZ,
        New_Zealand = NZ,
        NewZealand = NZ
    }
}
