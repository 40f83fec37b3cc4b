using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An inventory adjustment: lines that change the quantities and values of items on hand against other accounts.
    /// </summary>
    public class InventoryAdjustment : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string InventoryJournalNumber { get; set; }

        public DateTime Date { get; set; }

        public bool IsYearEndAdjustment { get; set; }

        public string Memo { get; set; }

        public CategoryLink Category { get; set; }

        public List<InventoryAdjustmentLine> Lines { get; set; }
    }
}
