using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A system user of the company file (a user that services log in as, with a password).
    /// </summary>
    public class SystemUser : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public long RowVersion { get; set; }
    }
}
