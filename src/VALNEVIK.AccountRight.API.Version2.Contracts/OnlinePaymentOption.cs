namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a customer can pay a sale online, carried as the company file's code.
    /// </summary>
    public enum OnlinePaymentOption
    {

    }
}
