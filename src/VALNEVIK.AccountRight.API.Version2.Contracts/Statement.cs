/*
 * Describes one statement line of an account as settable properties. It holds two dates, a
 * description and reference, an amount with an IsCredit flag, a status, and the source
 * transactions linked to it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bank feed statement line of an account.
    /// </summary>
    public class Statement : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public DateTime StatementDate { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public AccountLink Account { get; set; }

        public decimal Amount { get; set; }

        public bool IsCredit { get; set; }

        public IList<SourceTransaction> SourceTransactions { get; set; }

        /// <summary>
        /// An unset Status reads as New, the first StatementStatus member.
        /// </summary>
        public StatementStatus Status { get; set; }

        public string Reference { get; set; }
    }
}
