using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An inventory build (build items): lines that take component items out (negative quantities) and put the built
    /// items in, their amounts summing to nothing.
    /// </summary>
    public class InventoryBuild : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string InventoryJournalNumber { get; set; }

        public DateTime Date { get; set; }

        public string Memo { get; set; }

        public CategoryLink Category { get; set; }

        public IList<InventoryBuildLine> Lines { get; set; }
    }
}
