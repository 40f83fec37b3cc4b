/*
 * Holds the header of a sale order that every order layout shares, alongside Invoice. It differs
 * from Invoice in these ways: Freight is nullable, OrderType always holds a value, and
 * AppliedToDate records what has been applied. It also carries only the currency itself, with no
 * foreign amounts.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A sale order of any layout, with the fields all layouts share; OrderType is its layout.
    /// </summary>
    public class Order : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public string CustomerPurchaseOrderNumber { get; set; }

        public CustomerLink Customer { get; set; }

        public DateTime? PromisedDate { get; set; }

        public OrderTerms Terms { get; set; }

        public bool IsTaxInclusive { get; set; }

        public string ShipToAddress { get; set; }

        public decimal Subtotal { get; set; }

        /// <summary>
        /// Nullable here, whereas Invoice.Freight always has a value, so an order can leave freight
        /// unset.
        /// </summary>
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

        /// <summary>
        /// Not nullable, unlike Invoice.InvoiceType, so every order carries some layout value.
        /// </summary>
        public OrderLayoutType OrderType { get; set; }

        public DocumentAction DeliveryStatus { get; set; }

        public bool IsTimeBillingSupported { get; set; }

        /// <summary>
        /// Sits beside BalanceDueAmount, and neither has a foreign-currency counterpart on an
        /// order.
        /// </summary>
        public decimal AppliedToDate { get; set; }

        public decimal BalanceDueAmount { get; set; }

        public OrderStatus Status { get; set; }

        public DateTime? LastPaymentDate { get; set; }

        /// <summary>
        /// Only the currency is named. There is no exchange rate, and Order does not implement
        /// IMultiCurrencyEvent, so code that works through that interface cannot take an order.
        /// </summary>
        public CurrencyLink ForeignCurrency { get; set; }

        public DateTime? LastModified { get; set; }
    }
}
