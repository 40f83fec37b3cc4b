using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to work out the discounts and finance charges of paying a customer's sales on given dates.
    /// </summary>
    public class CustomerPaymentCalculateDiscountsFees : PaymentCalculateDiscounts<CustomerPaymentCalculateDiscountsFeesItem>
    {
    }

    public class CustomerPaymentCalculateDiscountsFeesItem : PaymentCalculateDiscountsItem
    {
        public CustomerPaymentCalculateDiscountsFeesSale Sale { get; set; }
    }

    /// <summary>
    /// The sale an item is about; the response gives its currency and exchange rate.
    /// </summary>
    public class CustomerPaymentCalculateDiscountsFeesSale
    {
        public Guid UID { get; set; }

        public CustomerPaymentCalculateDiscountsFeesSaleType Type { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }
    }

    public enum CustomerPaymentCalculateDiscountsFeesSaleType
    {
        Sale
    }

    public class CustomerPaymentCalculateDiscountsFeesResponse : PaymentCalculateDiscountsResponse<CustomerPaymentCalculateDiscountsFeesResponseItem>
    {
    }

    /// <summary>
    /// The discount of a sale and the finance charge for paying it late.
    /// </summary>
    public class CustomerPaymentCalculateDiscountsFeesResponseItem : PaymentCalculateDiscountsResponseItem
    {
        public CustomerPaymentCalculateDiscountsFeesSale Sale { get; set; }

        public decimal FinanceCharge { get; set; }

        public decimal? FinanceChargeForeign { get; set; }
    }
}
