/*
 * Holds the header values of one inventory adjustment as settable properties with no behaviour;
 * declared without an access modifier, the class is internal to its assembly.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    class InventoryAdjustmentDto
    {
        public int RecordID { get; set; }
        /// <summary>
        /// CategoryID is nullable, so an adjustment can have no category.
        /// </summary>
        public int? CategoryID { get; set; }
        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Description { get; set; }
        public DateTime DateOccured { get; set; }
        public bool DateOccurredIs13Period { get; set; }
        public string Memo { get; set; }
    }
}
