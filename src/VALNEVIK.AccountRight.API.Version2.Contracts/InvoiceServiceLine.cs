using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a service invoice: an account with units, unit price and discount.
    /// </summary>
    public class InvoiceServiceLine : InvoiceLine, ICalculateAPIServiceLineFXModel
    {
        public AccountLink Account { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal? APIUnitPrice { get; set; }

        public decimal? DiscountPercent { get; set; }

        public decimal? APIDiscountPercent { get; set; }
    }
}
