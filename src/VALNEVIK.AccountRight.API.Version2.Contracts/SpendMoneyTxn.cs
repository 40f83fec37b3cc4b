/*
 * Carries a spend money transaction as plain settable properties with no logic. A header gives the
 * paying account, contact, payee and statement details, tax and currency settings, and totals. A
 * list of lines follows. It implements IPayFromAccount and IMultiCurrencyEvent through its public
 * properties.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A spend money transaction: a payment from an account (or the electronic payments clearing account) spread over lines.
    /// </summary>
    public class SpendMoneyTxn : BaseEntity2, IEntityUid, IPayFromAccount, IMultiCurrencyEvent
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string PaymentNumber { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// SupplierPayment has the same PayFrom and Account pair, with PayeeAddress and the three
        /// Statement fields.
        /// </summary>
        public PayFrom PayFrom { get; set; }

        public AccountLink Account { get; set; }

        public ContactLink Contact { get; set; }

        public string PayeeAddress { get; set; }

        public string StatementParticulars { get; set; }

        public string StatementCode { get; set; }

        public string StatementReference { get; set; }

        public bool IsTaxInclusive { get; set; }

        public CategoryLink Category { get; set; }

        public string Memo { get; set; }

        public bool ChequePrinted { get; set; }

        public DocumentAction DeliveryStatus { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public IList<SpendMoneyTxnLine> Lines { get; set; }

        /// <summary>
        /// TotalTax and AmountPaid are set by whoever builds the object. Nothing here sums them
        /// from Lines.
        /// </summary>
        public decimal TotalTax { get; set; }

        public decimal AmountPaid { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }
    }
}
