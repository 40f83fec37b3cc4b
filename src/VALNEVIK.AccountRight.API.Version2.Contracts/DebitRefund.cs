using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A refund received from a supplier of the debit on a purchase (a debit note), deposited to an account or to the undeposited funds.
    /// </summary>
    public class DebitRefund : BaseEntity2, IEntityUid, IDepositToAccount
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public SupplierLink Supplier { get; set; }

        public BillLink Bill { get; set; }

        public DepositTo DepositTo { get; set; }

        public AccountLink Account { get; set; }

        public string PaymentMethod { get; set; }

        public string Memo { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }
    }
}
