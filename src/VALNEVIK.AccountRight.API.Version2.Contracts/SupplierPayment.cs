/*
 * Holds a supplier payment as settable properties: paying account, supplier, payee and statement
 * details, amounts with a foreign counterpart, and the lines that apply it. Unlike SpendMoneyTxn,
 * it implements only IEntityUid, although it carries ForeignCurrency and CurrencyExchangeRate.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A payment to a supplier from an account (or the electronic payments clearing account), applied to the supplier's bills
    /// and purchase orders.
    /// </summary>
    public class SupplierPayment : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public PayFrom PayFrom { get; set; }

        public AccountLink Account { get; set; }

        public SupplierLink Supplier { get; set; }

        public string PayeeAddress { get; set; }

        public string StatementParticulars { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }

        public string PaymentNumber { get; set; }

        public DateTime Date { get; set; }

        public decimal AmountPaid { get; set; }

        /// <summary>
        /// AmountPaidForeign is nullable, whereas AmountPaid always has a value, zero if unset.
        /// </summary>
        public decimal? AmountPaidForeign { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public string Memo { get; set; }

        public DocumentAction DeliveryStatus { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }

        /// <summary>
        /// Through this type, callers can only enumerate Lines, not add to them. A lazily built
        /// sequence is run again on each enumeration.
        /// </summary>
        public IEnumerable<SupplierPaymentLine> Lines { get; set; }
    }
}
