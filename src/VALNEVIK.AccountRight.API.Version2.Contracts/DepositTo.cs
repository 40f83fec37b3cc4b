namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Where a receipt is deposited: to an account, or to the undeposited funds (an online payment goes there too).
    /// </summary>
    public enum DepositTo
    {
        Account = 0,
        UndepositedFunds = 1,
        Undeposited = UndepositedFunds,
        OnlinePayment = 2,
        AccountBalance = Account
    }
}
