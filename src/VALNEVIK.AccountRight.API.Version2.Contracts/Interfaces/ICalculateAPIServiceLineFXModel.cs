namespace VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces
{
    /// <summary>
    /// A sale line priced as a service (units, unit price, discount and total), possibly in a foreign currency, as the service line calculation reads and completes it.
    /// </summary>
    public interface ICalculateAPIServiceLineFXModel
    {
        decimal? UnitCount { get; set; }

        decimal? APIUnitPrice { get; set; }

        decimal? APIDiscountPercent { get; set; }

        decimal Total { get; set; }

        decimal? UnitPriceForeign { get; set; }

        decimal? TotalForeign { get; set; }

        TaxCodeLink TaxCode { get; }
    }
}
