using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The purchase an item of a supplier payment discount calculation is about; the response gives its currency and exchange rate.
    /// </summary>
    public class SupplierPaymentCalculateDiscountsPurchase
    {
        public Guid UID { get; set; }

        public SupplierPaymentCalculateDiscountsPurchaseType Type { get; set; }

        public CurrencyLink ForeignCurrency { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }
    }

    public enum SupplierPaymentCalculateDiscountsPurchaseType
    {
        Bill
    }
}
