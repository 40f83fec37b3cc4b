namespace VALNEVIK.AccountRight.API.Version1.Contracts
{
    /// <summary>
    /// How an employee's pay slips are delivered, carried as the company file's code.
    /// </summary>
    public enum PaySlipDeliveryOptions
    {
    }
}
