namespace VALNEVIK.AccountRight.API.Core.Utilities.Auditor
{
    /// <summary>
    /// The auditor of a host that keeps no audit trail (a local company file): it records nothing.
    /// </summary>
    public class NullAuditorStrategy : IAuditor
    {
        public void Log(AuditEntry entry)
        {
        }
    }
}
