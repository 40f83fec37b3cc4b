using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of any layout: a supplier's quote kept as a purchase order not yet placed. Its members are those of
    /// the purchase order of the same name (the quote query helper reads the quote as an order and takes them over); what
    /// only an order has (status, payments, receipts) it has not.
    /// </summary>
    public class PurchaseQuote : IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string SupplierInvoiceNumber { get; set; }

        public SupplierLink Supplier { get; set; }

        public string ShipToAddress { get; set; }

        public PurchaseTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public decimal Subtotal { get; set; }

        public decimal? Freight { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public decimal TotalTax { get; set; }

        public decimal TotalAmount { get; set; }

        public CategoryLink Category { get; set; }

        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public string JournalMemo { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }
    }
}
