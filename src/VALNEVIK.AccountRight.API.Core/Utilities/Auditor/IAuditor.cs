/*
 * Takes one AuditEntry per Log call; NullAuditorStrategy implements it by recording nothing.
 */
namespace VALNEVIK.AccountRight.API.Core.Utilities.Auditor
{
    public interface IAuditor
    {
        void Log(AuditEntry entry);
    }
}
