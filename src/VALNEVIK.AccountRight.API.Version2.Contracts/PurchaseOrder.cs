using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An order to a supplier of any layout, with its totals and what has been paid on it; OrderType is its layout.
    /// </summary>
    public class PurchaseOrder : BaseEntity2, IEntityUid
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

        public bool IsReportable { get; set; }

        public ComplianceRegion ComplianceRegion { get; set; }

        public decimal Subtotal { get; set; }

        public decimal? Freight { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public decimal TotalTax { get; set; }

        public decimal TotalAmount { get; set; }

        public CategoryLink Category { get; set; }

        public string JournalMemo { get; set; }

        public decimal AppliedToDate { get; set; }

        public decimal BalanceDueAmount { get; set; }

        public PurchaseOrderStatus Status { get; set; }

        public DateTime? LastPaymentDate { get; set; }

        public OrderLayoutType OrderType { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        /// <summary>True for a closed order, whose received items a bill has taken over.</summary>
        public bool HasReversedReceivedItems { get; set; }
    }
}
