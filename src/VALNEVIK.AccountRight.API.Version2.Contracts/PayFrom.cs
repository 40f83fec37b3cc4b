namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What a payment is paid from: an account, or the electronic payments clearing account.
    /// </summary>
    public enum PayFrom
    {
        Account = 0,
        ElectronicPayment = 1
    }
}
