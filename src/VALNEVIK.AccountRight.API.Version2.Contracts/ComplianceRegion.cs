namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ComplianceRegion
    {
        AU,
        NZ,
        New_Zealand = NZ,
        Australia = AU,
        NewZealand = NZ
    }
}
