/*
 * Holds the header of a sale that every invoice layout shares. Each money amount is kept in the
 * local currency and also has a nullable Foreign twin for the invoice's own currency.
 * InvoiceWithLines<TLine> derives from it to add the lines of a particular layout. IEntityUid is
 * met through UID, and IMultiCurrencyEvent through ForeignCurrency and CurrencyExchangeRate.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An invoice (a sale) of any layout, with the fields all layouts share; InvoiceType is its layout.
    /// </summary>
    public class Invoice : BaseEntity2, IEntityUid, IMultiCurrencyEvent
    {
        public Guid UID { get; set; }

        /// <summary>
        /// The record's change counter, matching what each line carries in LineRowVersion.
        /// </summary>
        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string CustomerPurchaseOrderNumber { get; set; }

        public CustomerLink Customer { get; set; }

        public DateTime? PromisedDate { get; set; }

        public InvoiceTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public string ShipToAddress { get; set; }

        public decimal Subtotal { get; set; }

        /// <summary>
        /// Like every Foreign amount below, this is nullable, while its local counterpart always
        /// holds a value.
        /// </summary>
        public decimal? SubtotalForeign { get; set; }

        public decimal Freight { get; set; }

        public decimal? FreightForeign { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public decimal TotalTax { get; set; }

        public decimal? TotalTaxForeign { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal? TotalAmountForeign { get; set; }

        public CategoryLink Category { get; set; }

        public EmployeeLink Salesperson { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public string JournalMemo { get; set; }

        public string ReferralSource { get; set; }

        /// <summary>
        /// Nullable, so an invoice may carry no layout. Several names of InvoiceLayoutType share
        /// one code: Item, ItemInvoice and ProfessionalForeign all equal Itemised (2).
        /// </summary>
        public InvoiceLayoutType? InvoiceType { get; set; }

        public DocumentAction? InvoiceDeliveryStatus { get; set; }

        public OnlinePaymentOption? OnlinePaymentMethod { get; set; }

        public bool? CanApplySurcharge { get; set; }

        public bool? CanApplyBPay { get; set; }

        public SaleOrderLink Order { get; set; }

        public decimal BalanceDueAmount { get; set; }

        public decimal? BalanceDueAmountForeign { get; set; }

        public SaleStatus Status { get; set; }

        public bool LastPaymentDatePopulated { get; set; }

        public DateTime? LastPaymentDate { get; set; }

        public List<InvoicePaymentSchedule> PaymentSchedules { get; set; }

        /// <summary>
        /// Together with CurrencyExchangeRate this fulfils IMultiCurrencyEvent, so multi-currency
        /// handling can read any invoice through that interface.
        /// </summary>
        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
