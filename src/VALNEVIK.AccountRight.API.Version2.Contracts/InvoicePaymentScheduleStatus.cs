namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The state of an instalment of an invoice's payment schedule.
    /// </summary>
    public enum InvoicePaymentScheduleStatus
    {
        Pending,
        PartPayment,
        Paid
    }
}
