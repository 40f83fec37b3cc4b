/*
 * Carries one purchase order line row: its parent order id, line type, local and foreign amounts
 * and tax, optional tax code id, and record id.
 */
using VALNEVIK.Huxley.API.Enums;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderLineQueryDto
    {
        public int ParentPurchaseOrderId { get; set; }
        public PurchaseOrderLineTypes Type { get; set; }
        public decimal? Amount { get; set; }
        public decimal? AmountForeign { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? TaxAmountForeign { get; set; }
        public int? TaxCodeId { get; set; }
        public int RecordId { get; set; }
    }
}
