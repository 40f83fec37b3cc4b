using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// Whether a bill (UID) has been reversed, and the bill that reverses it.
    /// </summary>
    public class BillReverseInfo : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        /// <summary>
        /// The UID of the reversing bill; nullable, for a bill that has none.
        /// </summary>
        public Guid? ReversingBillUid { get; set; }

        public bool BillIsReversed { get; set; }
    }
}
