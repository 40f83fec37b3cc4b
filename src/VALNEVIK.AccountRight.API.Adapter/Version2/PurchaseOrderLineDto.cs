/*
 * Holds one purchase order line's row values as plain settable properties with no behaviour.
 */
using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderLineDto
    {
        public int RecordId { get; set; }
        public int ParentPurchaseOrderId { get; set; }     
        public PurchaseOrderLineTypes Type { get; set; }       
        public string Description { get; set; }           
        /// <summary>
        /// Kept as raw bytes; the service line mapper turns such counters into a long row version.
        /// </summary>
        public byte[] ChangeCtr { get; set; }          
        public int LineNumber { get; set; }      
    }
}
