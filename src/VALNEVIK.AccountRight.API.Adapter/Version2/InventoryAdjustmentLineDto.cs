/*
 * Holds one line of an inventory adjustment as plain public properties: quantity and money values,
 * optional account id, and link objects for the item, job and location.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InventoryAdjustmentLineDto
    {
        public int RecordID { get; set; }
        public int RowID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public decimal UnitCount { get; set; }
        public decimal UnitAmount { get; set; }
        /// <summary>
        /// Amount is stored alongside UnitCount and UnitAmount; nothing in this class derives it
        /// from them or checks that they agree.
        /// </summary>
        public decimal Amount { get; set; }
        public ItemLinkDto ItemLink { get; set; }
        public int? AccountId { get; set; }
        public JobLinkDto JobLink { get; set; }
        public string Memo { get; set; }
        public LocationLinkDto LocationLink { get; set; }
    }
}
