namespace VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces
{
    /// <summary>
    /// A sale line priced as a service (units, unit price, discount and total), as the service line calculation reads and completes it.
    /// </summary>
    public interface ICalculateAPIServiceLineModel
    {
        decimal? UnitCount { get; set; }

        decimal? APIUnitPrice { get; set; }

        decimal? APIDiscountPercent { get; set; }

        decimal Total { get; set; }

        TaxCodeLink TaxCode { get; }
    }
}
