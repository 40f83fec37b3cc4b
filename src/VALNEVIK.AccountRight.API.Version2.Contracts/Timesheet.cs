namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's timesheet (the timesheet repository's request and response; its members come with the timesheet area).
    /// </summary>
    public class Timesheet
    {
    }
}
