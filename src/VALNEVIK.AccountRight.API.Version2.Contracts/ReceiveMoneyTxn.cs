/*
 * Holds a receive money transaction as plain settable properties with no logic of its own. A
 * header names the deposit target, contact, date, amount and tax and currency settings. A list of
 * lines each carries its own account, job and tax code. It implements IDepositToAccount through
 * its public properties.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A receive money transaction: money received into an account (or the undeposited funds) spread over lines.
    /// </summary>
    public class ReceiveMoneyTxn : BaseEntity2, IEntityUid, IDepositToAccount
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public DepositTo DepositTo { get; set; }

        public AccountLink Account { get; set; }

        public ContactLink Contact { get; set; }

        public string ReceiptNumber { get; set; }

        public DateTime Date { get; set; }

        public decimal AmountReceived { get; set; }

        public string PaymentMethod { get; set; }

        public bool IsTaxInclusive { get; set; }

        public decimal TotalTax { get; set; }

        public CategoryLink Category { get; set; }

        public string Memo { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        /// <summary>
        /// Lines is a list, so callers can add to it after construction. It is null until set.
        /// </summary>
        public IList<ReceiveMoneyTxnLine> Lines { get; set; }
    }
}
