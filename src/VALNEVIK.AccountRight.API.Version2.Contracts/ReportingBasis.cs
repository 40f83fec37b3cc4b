namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The basis a report's figures are worked out on: as earned or incurred (accrual) or as paid (cash).
    /// </summary>
    public enum ReportingBasis
    {
        Accrual,
        Cash
    }
}
