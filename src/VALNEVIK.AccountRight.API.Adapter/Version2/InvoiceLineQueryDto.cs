/*
 * Defines plain data holders for rows read while querying invoices: one for inventory transactions
 * and one for invoice lines, whose nullable fields may be null when a row has no value.
 */
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Quantity is a double, while the amount fields are decimal.
    /// </summary>
    public class InventoryTransactionDto
    {
        public int RecordId { get; set; }
        public int ItemId { get; set; }
        public double Quantity { get; set; }
        public decimal UnitAmount { get; set; }
        public decimal NumberItemsPerSellingUnit { get; set; }
    }

    public class InvoiceLineQueryDto
    {
        public int RecordId { get; set; }
        public int LineRecordId { get; set; }
        public int Type { get; set; }
        public decimal? Amount { get; set; }
        public decimal? AmountForeign { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? TaxAmountForeign { get; set; }
        public int? TaxCodeId { get; set; }
        public int LineNumber { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string Description { get; set; }
        public int? JobId { get; set; }
        public int? ItemId { get; set; }
        public int? LocationId { get; set; }
        /// <summary>
        /// The time-billing helper uses UnitAmount or UnitAmountInclusive as the line rate,
        /// depending on whether the invoice is tax inclusive; a null value becomes 0.
        /// </summary>
        public decimal? UnitAmount { get; set; }
        public decimal? UnitAmountForeign { get; set; }
        public decimal? UnitAmountInclusive { get; set; }
        public decimal? UnitAmountInclusiveForeign { get; set; }
        /// <summary>
        /// The time-billing helper copies this into Hours for activity lines and into Units for
        /// item lines.
        /// </summary>
        public decimal? ShipQuantity { get; set; }
        public decimal? DiscountPercent { get; set; }
        public int? AccountId { get; set; }
        public DateTime? Date { get; set; }
        public int? ActivityId { get; set; }
        public decimal? UnitCount { get; set; }
        public string UnitOfMeasure { get; set; }

    }
}
