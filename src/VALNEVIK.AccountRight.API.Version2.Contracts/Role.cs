using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A role that users of the company file can have.
    /// </summary>
    public class Role : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public string Name { get; set; }

        public long RowVersion { get; set; }
    }
}
