using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The discounts worked out for the transactions of a request.
    /// </summary>
    public class PaymentCalculateDiscountsResponse<TItem> where TItem : PaymentCalculateDiscountsResponseItem
    {
        public IEnumerable<TItem> Items { get; set; }
    }

    /// <summary>
    /// What paying one transaction on the payment date comes to: its balance due and due date, and the discount for early
    /// payment (none after the discount expires); the foreign amounts for a transaction in a foreign currency.
    /// </summary>
    public class PaymentCalculateDiscountsResponseItem
    {
        public int RequestID { get; set; }

        public DateTime PaymentDate { get; set; }

        public DateTime BalanceDueDate { get; set; }

        public decimal BalanceDue { get; set; }

        public decimal? BalanceDueForeign { get; set; }

        public DateTime DiscountExpiryDate { get; set; }

        public decimal Discount { get; set; }

        public decimal? DiscountForeign { get; set; }
    }
}
