namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ComplianceRegion
    {
        AU,
        Australia = AU,
        NZ,
        New_Zealand = NZ
    }
}
