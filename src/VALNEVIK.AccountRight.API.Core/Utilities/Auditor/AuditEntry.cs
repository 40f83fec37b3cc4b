using System;

namespace VALNEVIK.AccountRight.API.Core.Utilities.Auditor
{
    /// <summary>
    /// One audited login attempt on a company file.
    /// </summary>
    public class AuditEntry
    {
        public AuditEntry(Guid? companyFileId)
        {
            CompanyFileId = companyFileId;
        }

        public Guid? CompanyFileId { get; }

        public string Credential { get; set; }

        public Guid? MyDotUserId { get; set; }

        public Guid? SessionId { get; set; }

        public string Event { get; set; }
    }
}
