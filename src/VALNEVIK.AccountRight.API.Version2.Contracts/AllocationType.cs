namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How an amount is allocated; an employee's bank account takes a percentage (Percent, also named Proportionally) or the Remainder.
    /// </summary>
    public enum AllocationType
    {
        None,
        Equally,
        Proportionally,
        Remainder,
        Percent = Proportionally
    }
}
