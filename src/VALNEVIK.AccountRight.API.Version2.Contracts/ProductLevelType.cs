namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ProductLevelType
    {
        Unknown,
        Basic,
        Standard,
        Accountant,
        Practice
    }
}
