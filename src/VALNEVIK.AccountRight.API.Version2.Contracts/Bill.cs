/*
 * Carries one bill with most amounts held twice: a local decimal and a nullable Foreign twin, as
 * with Subtotal and SubtotalForeign. ForeignCurrency and CurrencyExchangeRate go with those twins,
 * and the class takes part in IMultiCurrencyEvent.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A bill (a purchase from a supplier) of any layout, with its totals and what is still owed; BillType is its layout.
    /// IsForeignBill is true when the bill is in a foreign currency.
    /// </summary>
    public class Bill : BaseEntity2, IEntityUid, IMultiCurrencyEvent
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string SupplierInvoiceNumber { get; set; }

        public SupplierLink Supplier { get; set; }

        public string ShipToAddress { get; set; }

        public DateTime? PromisedDate { get; set; }

        public Terms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        /// <summary>
        /// Nullable, so it can be true, false or unset.
        /// </summary>
        public bool? IsReportable { get; set; }

        public decimal Subtotal { get; set; }

        public decimal? SubtotalForeign { get; set; }

        /// <summary>
        /// Freight is nullable while Subtotal, TotalTax and TotalAmount are not, so a bill may
        /// carry no freight value at all.
        /// </summary>
        public decimal? Freight { get; set; }

        public decimal? FreightForeign { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public decimal TotalTax { get; set; }

        public decimal? TotalTaxForeign { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal? TotalAmountForeign { get; set; }

        public CategoryLink Category { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public string JournalMemo { get; set; }

        /// <summary>
        /// Item and Itemised share the code 2, so both names read back as the same value.
        /// </summary>
        public BillLayoutType BillType { get; set; }

        public DocumentAction BillDeliveryStatus { get; set; }

        public PurchaseOrderLink Order { get; set; }

        /// <summary>
        /// AppliedToDate and BalanceDueAmount are always present in local currency; their Foreign
        /// versions are nullable.
        /// </summary>
        public decimal AppliedToDate { get; set; }

        public decimal? AppliedToDateForeign { get; set; }

        public decimal BalanceDueAmount { get; set; }

        public decimal? BalanceDueAmountForeign { get; set; }

        public PurchaseStatus Status { get; set; }

        /// <summary>
        /// A separate flag sits beside the nullable LastPaymentDate.
        /// </summary>
        public bool LastPaymentDatePopulated { get; set; }

        public DateTime? LastPaymentDate { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public bool IsForeignBill { get; set; }
    }
}
