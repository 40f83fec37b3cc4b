using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A line of a time billing order: Hours of an activity or Units of an item, at Rate; TotalSupplied is true when the request gives the line's Total.
    /// </summary>
    public class OrderTimeBillingLine : OrderLine
    {
        public DateTime? Date { get; set; }

        public ActivityLink Activity { get; set; }

        public decimal? Hours { get; set; }

        public ItemLink Item { get; set; }

        public decimal? Units { get; set; }

        public decimal? Rate { get; set; }

        public bool TotalSupplied { get; set; }
    }
}
