using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an item quote: an item line (Item, ShipQuantity) or, as HybridType says, a service line (Account, UnitCount).
    /// HybridType and AccountSupplied follow from the links the line names; DiscountPercent is ActualDiscountPercent, which
    /// is null when the request gives none; the service line calculation reads UnitPrice and DiscountPercent.
    /// </summary>
    public class QuoteItemLine : QuoteLine, ICalculateAPIServiceLineModel
    {
        public HybridType HybridType => Item != null ? HybridType.Item : Account != null ? HybridType.Service : HybridType.Default;

        public ItemLink Item { get; set; }

        public AccountLink Account { get; set; }

        public bool AccountSupplied => Account != null;

        public decimal ShipQuantity { get; set; }

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal UnitPrice { get; set; }

        decimal? ICalculateAPIServiceLineModel.APIUnitPrice { get => UnitPrice; set => UnitPrice = value ?? 0; }

        public decimal DiscountPercent { get => ActualDiscountPercent ?? 0; set => ActualDiscountPercent = value; }

        public decimal? ActualDiscountPercent { get; set; }

        decimal? ICalculateAPIServiceLineModel.APIDiscountPercent { get => ActualDiscountPercent; set => ActualDiscountPercent = value; }
    }
}
