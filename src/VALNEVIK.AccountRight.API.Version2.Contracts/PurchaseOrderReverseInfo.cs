using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The status of a purchase order (UID), the bill it was converted to and the event that reverses that bill.
    /// </summary>
    public class PurchaseOrderReverseInfo : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public string PurchaseOrderStatus { get; set; }

        public Guid? ConvertedEventUid { get; set; }

        public string ConvertedEventType { get; set; }

        public Guid? ReversingEventUid { get; set; }

        public bool ConvertedBillIsReversed { get; set; }
    }
}
