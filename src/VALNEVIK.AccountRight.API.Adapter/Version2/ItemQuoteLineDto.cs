/*
 * Defines the data carried by one item-layout quote line: optional job and item references with
 * their names and numbers, unit prices with and without tax, shipped quantity, discount percent
 * and an account id.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2 {
    /// <summary>
    /// Inherits the shared quote line fields from QuoteLineDto. Every added value type is nullable,
    /// so a line can leave any of them unset.
    /// </summary>
    public class ItemQuoteLineDto : QuoteLineDto {
        public System.Nullable<System.Guid> JobUid { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }
        public System.Nullable<System.Guid> ItemUid { get; set; }
        public string ItemName { get; set; }
        public string ItemNumber { get; set; }
        public System.Nullable<decimal> UnitAmount { get; set; }
        public System.Nullable<decimal> UnitAmountInclusive { get; set; }
        public System.Nullable<decimal> ShipQuantity { get; set; }
        public System.Nullable<decimal> DiscountPercent { get; set; }
        public System.Nullable<int> AccountId { get; set; }
    }
}
