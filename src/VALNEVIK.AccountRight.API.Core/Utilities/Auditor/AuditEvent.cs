/*
 * Two outcomes, Success and Failure, numbered 0 and 1 by their declaration order.
 */
namespace VALNEVIK.AccountRight.API.Core.Utilities.Auditor
{
    public enum AuditEvent
    {
        Success,
        Failure
    }
}
