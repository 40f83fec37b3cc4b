namespace VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces
{
    /// <summary>
    /// A receipt that is deposited to an account or to the undeposited funds.
    /// </summary>
    public interface IDepositToAccount
    {
        DepositTo DepositTo { get; }

        AccountLink Account { get; }
    }
}
