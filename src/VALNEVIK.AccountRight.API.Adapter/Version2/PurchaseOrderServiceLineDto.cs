/*
 * Row shape for service purchase order lines, adding an optional account key and optional job UID,
 * name and number.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderServiceLineDto : PurchaseOrderLineDto
    {
        public int? AccountId { get; set; }
        public Guid? JobUid { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }
    }
}
