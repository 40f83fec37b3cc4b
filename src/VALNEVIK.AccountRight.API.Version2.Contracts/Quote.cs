using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale quote of any layout, with the fields all layouts share; QuoteType is its layout. Status is the quote's
    /// status as the company file keeps it (the business layer's SaleQuoteStatus, which the command helper hands on as it is).
    /// </summary>
    public class Quote : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string CustomerPurchaseOrderNumber { get; set; }

        public CustomerLink Customer { get; set; }

        public DateTime? PromisedDate { get; set; }

        public QuoteTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public string ShipToAddress { get; set; }

        public decimal Subtotal { get; set; }

        public decimal? Freight { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public decimal TotalTax { get; set; }

        public decimal TotalAmount { get; set; }

        public CategoryLink Category { get; set; }

        public EmployeeLink Salesperson { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public string JournalMemo { get; set; }

        public string ReferralSource { get; set; }

        public QuoteLayoutType QuoteType { get; set; }

        public DocumentAction DeliveryStatus { get; set; }

        public bool IsTimeBillingSupported { get; set; }

        public decimal BalanceDueAmount { get; set; }

        public SaleQuoteStatus Status { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
