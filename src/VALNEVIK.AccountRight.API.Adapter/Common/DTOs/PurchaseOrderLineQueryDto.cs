/*
 * Holds a purchase order line's record id and its line type.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Common.DTOs
{
    public class PurchaseOrderLineQueryDto
    {
        public int RecordId { get; set; }

        public PurchaseOrderLineTypes Type { get; set; }
    }

}
