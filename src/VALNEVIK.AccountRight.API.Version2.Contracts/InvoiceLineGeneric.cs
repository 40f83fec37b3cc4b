using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of an invoice of any layout, with the fields of every layout's line; only those of the invoice's layout are filled.
    /// </summary>
    public class InvoiceLineGeneric : InvoiceLine
    {
        public ItemLink Item { get; set; }

        public LocationLink Location { get; set; }

        public AccountLink Account { get; set; }

        public ActivityLink Activity { get; set; }

        public DateTime? Date { get; set; }

        public decimal ShipQuantity { get; set; }

        public decimal? Hours { get; set; }

        public decimal? Units { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal? UnitPriceForeign { get; set; }

        public decimal? Rate { get; set; }

        public decimal DiscountPercent { get; set; }

        public decimal CostOfGoodsSold { get; set; }
    }
}
