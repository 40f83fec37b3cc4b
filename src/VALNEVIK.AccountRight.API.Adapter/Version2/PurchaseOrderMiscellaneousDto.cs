/*
 * Data shapes for miscellaneous purchase orders. The header adds nothing to PurchaseOrderDto,
 * while each line also carries an optional account id and a job uid, name and number.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderMiscellaneousDto : PurchaseOrderDto
    {
        public PurchaseOrderMiscellaneousDto()
        {
        }
    }

    public class PurchaseOrderMiscellaneousLineDto : PurchaseOrderLineDto
    {
        public Int32? AccountId { get; set; }
        public Guid? JobUid { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }


    }
}
