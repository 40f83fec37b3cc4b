/*
 * Keys one transfer by its UID through IEntityUid on a BaseEntity2. A single decimal Amount stands
 * for both FromAccount and ToAccount, with no lines to split it, and RowVersion, TransferNumber,
 * Memo and Category are carried beside it.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A transfer money transaction: an amount moved from one account to another.
    /// </summary>
    public class TransferMoneyTxn : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string TransferNumber { get; set; }

        public DateTime Date { get; set; }

        public AccountLink FromAccount { get; set; }

        public AccountLink ToAccount { get; set; }

        public decimal Amount { get; set; }

        public string Memo { get; set; }

        public CategoryLink Category { get; set; }
    }
}
