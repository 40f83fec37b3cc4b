using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The fields all invoice layouts share; TLine is the layout's line.
    /// </summary>
    public abstract class InvoiceWithLines<TLine> : BaseEntity2, IEntityUid, IMultiCurrencyEvent
        where TLine : InvoiceLine
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string CustomerPurchaseOrderNumber { get; set; }

        public CustomerLink Customer { get; set; }

        public DateTime? PromisedDate { get; set; }

        public InvoiceTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public IList<TLine> Lines { get; set; }

        public decimal Freight { get; set; }

        public decimal? FreightForeign { get; set; }

        public TaxCodeLink FreightTaxCode { get; set; }

        public CategoryLink Category { get; set; }

        public EmployeeLink Salesperson { get; set; }

        public string Comment { get; set; }

        public string ShippingMethod { get; set; }

        public string JournalMemo { get; set; }

        public string ReferralSource { get; set; }

        public DocumentAction? InvoiceDeliveryStatus { get; set; }

        public OnlinePaymentOption? OnlinePaymentMethod { get; set; }

        public bool? CanApplySurcharge { get; set; }

        public bool? CanApplyBPay { get; set; }

        public SaleOrderLink Order { get; set; }

        public List<InvoicePaymentSchedule> PaymentSchedules { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }
    }
}
