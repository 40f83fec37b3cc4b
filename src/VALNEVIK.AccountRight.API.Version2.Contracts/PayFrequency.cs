namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// How often an employee is paid; Default is the company's usual frequency.
    /// </summary>
    public enum PayFrequency
    {
        Default = 0,
        Weekly = 1,
        Fortnightly = 2,
        Monthly = 3,
        Quarterly = 4,
        Daily = 5
    }
}
