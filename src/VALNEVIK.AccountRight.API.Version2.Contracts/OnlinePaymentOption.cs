namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How a customer can pay a sale online, carried as the company file's code; None when the sale takes no online payment.
    /// </summary>
    public enum OnlinePaymentOption
    {
        /// <summary>
        /// None is 0 and the default, so an unset option means no online payment.
        /// </summary>
        None,
        BSB,
        All,
        DoNotUse,
        Charges,
        NoCharges
    }
}
