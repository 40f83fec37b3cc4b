/*
 * Holds one fetched row: the purchase order UID and status code, the converted and reversing event
 * UIDs, the converted event type, and the change counter.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderReverseInfoDto
    {
        public Guid PurchaseOrderUid { get; set; }
        public int PurchaseOrderStatus { get; set; }
        public Guid? ConvertedBusinessEventUid { get; set; }
        public int ConvertedBusinessEventType { get; set; }
        public Guid? ReversingBusinessEventUid { get; set; }
        public byte[] ChangeCtr { get; set; }
    }
}
