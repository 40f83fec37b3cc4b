namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of an instalment of an invoice's payment schedule, carried as the company file's code.
    /// </summary>
    public enum InvoicePaymentScheduleType
    {
    }
}
