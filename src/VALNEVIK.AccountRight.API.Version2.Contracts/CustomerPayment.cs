using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A payment received from a customer, deposited to an account or to the undeposited funds, applied to its invoices and orders.
    /// </summary>
    public class CustomerPayment : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public Guid? TransactionUID { get; set; }

        public DepositTo DepositTo { get; set; }

        public AccountLink Account { get; set; }

        public CustomerLink Customer { get; set; }

        public string ReceiptNumber { get; set; }

        public DateTime Date { get; set; }

        public string PaymentMethod { get; set; }

        public string Memo { get; set; }

        public decimal AmountReceived { get; set; }

        public decimal? AmountReceivedForeign { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public List<CustomerPaymentLine> Invoices { get; set; }
    }
}
