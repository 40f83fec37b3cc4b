using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A user of the company file, with its roles.
    /// </summary>
    public class User : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public string MYDOTIdentity { get; set; }

        public bool IsAdvisor { get; set; }

        public RoleLink[] Roles { get; set; }

        /// <summary>On a write: whether the user is invited to the online company file.</summary>
        public bool? InviteUser { get; set; }

        /// <summary>On a write: whether the user administers the online company file.</summary>
        public bool? IsOnlineAdministrator { get; set; }

        public long RowVersion { get; set; }
    }
}
