using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a service bill: an amount to an account, optionally as units at a unit price less a discount.
    /// </summary>
    public class BillServiceLine : BillLine, ICalculateAPIServiceLineFXModel
    {
        public AccountLink Account { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        decimal? ICalculateAPIServiceLineFXModel.APIUnitPrice { get => UnitPrice; set => UnitPrice = value; }

        public decimal? DiscountPercent { get; set; }

        decimal? ICalculateAPIServiceLineFXModel.APIDiscountPercent { get => DiscountPercent; set => DiscountPercent = value; }
    }
}
