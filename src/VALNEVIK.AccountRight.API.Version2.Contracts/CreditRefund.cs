/*
 * Records money paid out to a customer from an account, tied to the sale whose credit it refunds
 * and to the customer.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A refund paid to a customer of the credit on a sale (a credit note).
    /// </summary>
    public class CreditRefund : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Amount has no foreign twin here; only ForeignCurrency names the currency.
        /// </summary>
        public decimal Amount { get; set; }

        public CustomerLink Customer { get; set; }

        public InvoiceLink Invoice { get; set; }

        public AccountLink Account { get; set; }

        public string Payee { get; set; }

        public string Memo { get; set; }

        public bool ChequePrinted { get; set; }

        /// <summary>
        /// DocumentAction is the same type Bill uses for BillDeliveryStatus.
        /// </summary>
        public DocumentAction DeliveryStatus { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }
    }
}
