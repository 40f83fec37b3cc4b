// Stand-in for Huxley's card business objects: a card (contact) and its customer, supplier, employee and personal kinds.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICard : IAggregateRoot
    {
        /// <summary>The card id the user enters (CardIdentifier).</summary>
        string Identifier { get; set; }

        bool IsIndividual { get; set; }

        /// <summary>The last name of an individual.</summary>
        string Name { get; set; }

        /// <summary>The first name of an individual.</summary>
        string Name2 { get; set; }

        string CompanyName { get; set; }

        bool IsVisible { get; set; }

        string Notes { get; set; }

        /// <summary>The kind of card (Card.CardType).</summary>
        CardType Type { get; }

        /// <summary>The card's addresses by address index (1 to 5).</summary>
        IDictionary<int, IAddress> Addresses { get; }

        /// <summary>The record ids of the custom list values chosen for the card (its CardCustomListValue rows).</summary>
        ICollection<int> CustomListValues { get; }
    }

    /// <summary>A card's photo (its CardImage row).</summary>
    public interface ICardImage
    {
        /// <summary>Record id of the card.</summary>
        int CardId { get; }

        /// <summary>The picture; null for a new image not yet given one.</summary>
        System.Drawing.Image Image { get; set; }
    }

    public interface ICustomer : ICard
    {
        ICustomerSellingDetails SellingDetails { get; }

        /// <summary>How the customer pays: also an ICardPaymentDetails and an IBankPaymentDetails.</summary>
        IPaymentDetails PaymentDetails { get; }
    }

    public interface ISupplier : ICard
    {
        ISupplierBuyingDetails BuyingDetails { get; }

        /// <summary>The bank account the supplier is paid to.</summary>
        ISupplierPaymentDetails PaymentDetails { get; }

        /// <summary>How the supplier refunds: also an ICardPaymentDetails and an IBankPaymentDetails.</summary>
        IPaymentDetails RefundDetails { get; }

        /// <summary>The supplier as a card.</summary>
        ICard Card { get; }
    }

    public interface IEmployee : ICard
    {
        /// <summary>How the employee is paid (EmployeePayrollDetail.PaymentMethod).</summary>
        PayMethod PaymentMethod { get; set; }

        /// <summary>The bank accounts an electronic pay is split over, by allocation number (1 to 3).</summary>
        IDictionary<int, IEmployeePayAllocation> PayAllocations { get; }
    }

    /// <summary>A bank account an employee's pay goes to (an EmployeePayAllocation row and its BankingDetail row).</summary>
    public interface IEmployeePayAllocation
    {
        AllocationType AllocationType { get; set; }

        decimal AllocationAmount { get; set; }

        IBankDetails BankingDetails { get; }
    }

    /// <summary>
    /// How an employee is paid, by number: 0 cash, 1 cheque, 2 electronic. Any enumeration value converts to it by its number
    /// (as the API's payment method does).
    /// </summary>
    public struct PayMethod : IEquatable<PayMethod>
    {
        public static readonly PayMethod Cash = new PayMethod(0);
        public static readonly PayMethod Cheque = new PayMethod(1);
        public static readonly PayMethod Electronic = new PayMethod(2);

        public PayMethod(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static implicit operator PayMethod(Enum value) => new PayMethod(Convert.ToInt32(value));

        public static bool operator ==(PayMethod left, PayMethod right) => left.Value == right.Value;

        public static bool operator !=(PayMethod left, PayMethod right) => left.Value != right.Value;

        public bool Equals(PayMethod other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PayMethod other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();
    }

    public interface IPersonal : ICard
    {
    }

    public interface ICustomerSellingDetails
    {
        /// <summary>Tax code record id; 0 for none.</summary>
        int TaxCodeId { get; set; }

        /// <summary>Freight tax code record id; 0 for none.</summary>
        int FreightTaxCodeId { get; set; }

        AustralianBusinessNumber ABN { get; }

        Money CreditLimit { get; }

        bool IsOnHold { get; set; }

        decimal VolumeDiscountRate { get; set; }

        bool UseCustomerTaxCode { get; set; }

        string Memo { get; set; }

        FormLayout InvoiceLayout { get; set; }

        Money BillingRate { get; }

        string PrintedForm { get; set; }

        string TaxIdNumber { get; set; }

        DocumentAction InvoiceDelivery { get; set; }

        /// <summary>Account record id; null for none.</summary>
        int? IncomeAccountId { get; set; }

        /// <summary>Comment record id; null for none.</summary>
        int? SaleCommentId { get; set; }

        /// <summary>ShippingMethod record id; null for none.</summary>
        int? ShippingMethodId { get; set; }

        /// <summary>Card record id of the employee who sells to the customer; null for none.</summary>
        int? SalesPersonId { get; set; }

        ICreditTerms CreditTerms { get; }
    }

    public interface ISupplierBuyingDetails
    {
        /// <summary>Tax code record id; 0 for none.</summary>
        int TaxCodeId { get; set; }

        /// <summary>Freight tax code record id; 0 for none.</summary>
        int FreightTaxCodeId { get; set; }

        AustralianBusinessNumber ABN { get; }

        Money CreditLimit { get; }

        decimal VolumeDiscountRate { get; set; }

        bool UseSupplierTaxCode { get; set; }

        string Memo { get; set; }

        FormLayout PurchaseLayout { get; set; }

        Money BillingRate { get; }

        string PrintedForm { get; set; }

        string TaxIdNumber { get; set; }

        /// <summary>True when payments to the supplier are reported as taxable payments.</summary>
        bool TaxablePaymentsReporting { get; set; }

        DocumentAction PurchaseDelivery { get; set; }

        Money CostPerHour { get; }

        /// <summary>Account record id; null for none.</summary>
        int? ExpenseAccountId { get; set; }

        /// <summary>ShippingMethod record id; null for none.</summary>
        int? ShippingMethodId { get; set; }

        /// <summary>Comment record id; null for none.</summary>
        int? PurchaseCommentId { get; set; }

        ICreditTerms CreditTerms { get; }
    }

    public interface ISupplierPaymentDetails
    {
        IBankDetails BankDetails { get; }
    }
}
