namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum ProductLevelType
    {
        Unknown,
        Basic,
        // The lowest level with payroll: every level from here up has it.
        Level30LCPS,
        Standard,
        Accountant,
        Practice
    }
}
