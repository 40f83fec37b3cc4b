using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A posted journal transaction of the general ledger and its lines, with the transaction it comes from.
    /// </summary>
    public class JournalTransaction : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string DisplayID { get; set; }

        public JournalType JournalType { get; set; }

        public SourceTransaction SourceTransaction { get; set; }

        public DateTime? DateOccurred { get; set; }

        public DateTime? DatePosted { get; set; }

        public string Description { get; set; }

        public IList<JournalTransactionLine> Lines { get; set; }
    }
}
