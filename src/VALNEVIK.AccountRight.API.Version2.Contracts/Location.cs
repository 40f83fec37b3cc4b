/*
 * Holds an inventory location's record: a short Identifier and a Name, whether it is active, the
 * CanSell flag, free-text notes and an Address.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A location where inventory is kept.
    /// </summary>
    public class Location : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }

        public bool CanSell { get; set; }

        public string Notes { get; set; }

        public Address Address { get; set; }
    }
}
