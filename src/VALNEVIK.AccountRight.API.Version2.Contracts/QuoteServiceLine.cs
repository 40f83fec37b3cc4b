using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a service quote: an account with units, unit price and discount, which the service line calculation reads.
    /// </summary>
    public class QuoteServiceLine : QuoteLine, ICalculateAPIServiceLineModel
    {
        public AccountLink Account { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? UnitPrice { get; set; }

        decimal? ICalculateAPIServiceLineModel.APIUnitPrice { get => UnitPrice; set => UnitPrice = value; }

        public decimal? DiscountPercent { get; set; }

        decimal? ICalculateAPIServiceLineModel.APIDiscountPercent { get => DiscountPercent; set => DiscountPercent = value; }
    }
}
