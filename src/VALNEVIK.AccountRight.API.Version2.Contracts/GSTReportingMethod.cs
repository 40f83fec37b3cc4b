/*
 * Names the two ways a general journal reports its GST.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum GSTReportingMethod
    {
        Standard,
        IncludedInGSTReporting
    }
}
