using System;

namespace VALNEVIK.AccountRight.API.Core.Interfaces.DTOs
{
    /// <summary>
    /// What opening a company file and logging in needs: where the file is and the user's credentials,
    /// or the Huxley login session of an earlier login.
    /// </summary>
    public class CompanyFileConnectionContext
    {
        public Guid CompanyFileId { get; set; }

        public Guid DataFileGuid { get; set; }

        public string ConnectionString { get; set; }

        public string DatabaseName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public Guid? MyDotUserId { get; set; }

        public string MyDotUserName { get; set; }

        public Guid? HuxleyLoginSessionId { get; set; }

        public bool IsSystem { get; set; }

        public bool IsCertificateUser { get; set; }

        public bool HasOAuthServiceToken { get; set; }

        public bool HasGranularScopes { get; set; }

        /// <summary>Whether the file's subscription is active (a cloud file only); null when not known.</summary>
        public bool? IsEntitlementActive { get; set; }
    }
}
