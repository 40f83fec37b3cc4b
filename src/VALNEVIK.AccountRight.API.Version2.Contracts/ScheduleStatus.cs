namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The state of an instalment of a payment schedule.
    /// </summary>
    public enum ScheduleStatus
    {
        Pending,
        PartPayment,
        Paid
    }
}
