/*
 * Two values, NoCheck (0) and CheckTimesheet (1), numbered implicitly in order.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum TimesheetPreferenceUsage
    {
        NoCheck,
        CheckTimesheet
    }
}
