// Stand-in for Huxley's card business objects (customer, supplier, employee, personal) and their addresses.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Entities;
using CardType = VALNEVIK.Huxley.API.Enums.CardType;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal abstract class CardObject : BusinessObjectBase, ISAPICard
    {
        public const int AddressCount = 5;

        protected CardObject(CardType cardType)
        {
            CardType = cardType;
            IsVisible = true;
            for (var index = 1; index <= AddressCount; index++)
                Addresses[index] = new AddressObject();
        }

        public CardType CardType { get; }

        public string Identifier { get; set; }

        public bool IsIndividual { get; set; }

        public string Name { get; set; }

        public string Name2 { get; set; }

        public string CompanyName { get; set; }

        public bool IsVisible { get; set; }

        public string Notes { get; set; }

        public API.Entities.CardType Type => (API.Entities.CardType)CardType;

        public IDictionary<int, IAddress> Addresses { get; } = new SortedDictionary<int, IAddress>();

        public ICollection<int> CustomListValues { get; } = new List<int>();

        public static CardObject Create(CardType cardType)
        {
            switch (cardType)
            {
                case CardType.Customer:
                    return new CustomerObject();
                case CardType.Supplier:
                    return new SupplierObject();
                case CardType.Employee:
                    return new EmployeeObject();
                default:
                    return new PersonalObject();
            }
        }
    }

    internal sealed class CustomerObject : CardObject, ICustomer
    {
        public CustomerObject() : base(CardType.Customer)
        {
        }

        public ICustomerSellingDetails SellingDetails { get; } = new SellingDetailsObject();

        public IPaymentDetails PaymentDetails { get; } = new PaymentDetailsObject();
    }

    internal sealed class SupplierObject : CardObject, ISupplier
    {
        public SupplierObject() : base(CardType.Supplier)
        {
        }

        public ISupplierBuyingDetails BuyingDetails { get; } = new BuyingDetailsObject();

        public ISupplierPaymentDetails PaymentDetails { get; } = new SupplierPaymentDetailsObject();

        public IPaymentDetails RefundDetails { get; } = new PaymentDetailsObject();

        public ICard Card => this;
    }

    internal sealed class EmployeeObject : CardObject, IEmployee
    {
        public EmployeeObject() : base(CardType.Employee)
        {
        }

        public PayMethod PaymentMethod { get; set; } = PayMethod.Cheque;

        public IDictionary<int, IEmployeePayAllocation> PayAllocations { get; } = new SortedDictionary<int, IEmployeePayAllocation>();
    }

    internal sealed class EmployeePayAllocationObject : IEmployeePayAllocation
    {
        public AllocationType AllocationType { get; set; }

        public decimal AllocationAmount { get; set; }

        public IBankDetails BankingDetails { get; } = new BankDetailsObject();
    }

    internal sealed class PersonalObject : CardObject, IPersonal
    {
        public PersonalObject() : base(CardType.Personal)
        {
        }
    }

    internal sealed class SellingDetailsObject : ICustomerSellingDetails
    {
        public int TaxCodeId { get; set; }

        public int FreightTaxCodeId { get; set; }

        public AustralianBusinessNumber ABN { get; } = new AustralianBusinessNumber();

        public Money CreditLimit { get; } = new Money();

        public bool IsOnHold { get; set; }

        public decimal VolumeDiscountRate { get; set; }

        public bool UseCustomerTaxCode { get; set; }

        public string Memo { get; set; }

        public FormLayout InvoiceLayout { get; set; }

        public Money BillingRate { get; } = new Money();

        public string PrintedForm { get; set; }

        public string TaxIdNumber { get; set; }

        public DocumentAction InvoiceDelivery { get; set; } = DocumentAction.Print;

        public int? IncomeAccountId { get; set; }

        public int? SaleCommentId { get; set; }

        public int? ShippingMethodId { get; set; }

        public int? SalesPersonId { get; set; }

        public ICreditTerms CreditTerms { get; } = new CreditTermsObject();
    }

    internal sealed class BuyingDetailsObject : ISupplierBuyingDetails
    {
        public int TaxCodeId { get; set; }

        public int FreightTaxCodeId { get; set; }

        public AustralianBusinessNumber ABN { get; } = new AustralianBusinessNumber();

        public Money CreditLimit { get; } = new Money();

        public decimal VolumeDiscountRate { get; set; }

        public bool UseSupplierTaxCode { get; set; }

        public string Memo { get; set; }

        public FormLayout PurchaseLayout { get; set; }

        public Money BillingRate { get; } = new Money();

        public string PrintedForm { get; set; }

        public string TaxIdNumber { get; set; }

        public bool TaxablePaymentsReporting { get; set; }

        public DocumentAction PurchaseDelivery { get; set; } = DocumentAction.Print;

        public Money CostPerHour { get; } = new Money();

        public int? ExpenseAccountId { get; set; }

        public int? ShippingMethodId { get; set; }

        public int? PurchaseCommentId { get; set; }

        public ICreditTerms CreditTerms { get; } = new CreditTermsObject();
    }

    internal sealed class CardImageObject : ICardImage
    {
        public CardImageObject(int cardId)
        {
            CardId = cardId;
        }

        public int CardId { get; }

        public System.Drawing.Image Image { get; set; }
    }

    internal sealed class CreditTermsObject : ICreditTerms
    {
        public TermsPaymentType PaymentType { get; set; }

        public int NumberOfDaysForBalanceDue { get; set; }

        public int NumberOfDaysForDiscount { get; set; }

        public double DiscountForEarlyPayment { get; set; }

        public double ChargeForLatePayment { get; set; }
    }

    /// <summary>Payment details of a card: its payment method, credit card and bank account.</summary>
    internal sealed class PaymentDetailsObject : ICardPaymentDetails, IBankPaymentDetails
    {
        public int? PaymentMethodId { get; set; }

        public string Notes { get; set; }

        public string CardNumber { get; set; }

        public string CardName { get; set; }

        public string BankNumber { get; set; }

        public string AccountNumber { get; set; }

        public string AccountName { get; set; }
    }

    internal sealed class SupplierPaymentDetailsObject : ISupplierPaymentDetails
    {
        public IBankDetails BankDetails { get; } = new BankDetailsObject();
    }

    internal sealed class AddressObject : IAddress
    {
        public string Salutation { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }

        public string Phone01 { get; set; }

        public string Phone02 { get; set; }

        public string Phone03 { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string WebAddress { get; set; }

        public string ContactName { get; set; }

        /// <summary>The address as lines: street; city, state and postcode; country (empty parts left out).</summary>
        public override string ToString()
            => string.Join(Environment.NewLine, new[]
            {
                Street,
                string.Join(" ", new[] { City, State, PostalCode }.Where(p => !string.IsNullOrWhiteSpace(p))),
                Country
            }.Where(p => !string.IsNullOrWhiteSpace(p)));

        public static bool IsEmpty(IAddress address)
            => new[]
            {
                address.Salutation, address.Street, address.City, address.State, address.Country, address.PostalCode, address.Phone01,
                address.Phone02, address.Phone03, address.Fax, address.Email, address.WebAddress, address.ContactName
            }.All(string.IsNullOrEmpty);
    }
}
