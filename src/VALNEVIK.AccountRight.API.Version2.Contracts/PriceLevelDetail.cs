using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The name the company file gives one of its item price levels (PriceLevelA ...).
    /// </summary>
    public class PriceLevelDetail : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
