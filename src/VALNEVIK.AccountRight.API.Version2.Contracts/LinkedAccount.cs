using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// One of the company file's linked (default) accounts, named by its kind.
    /// </summary>
    public class LinkedAccount : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Description { get; set; }

        public AccountLink Account { get; set; }
    }
}
