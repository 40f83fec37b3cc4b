using System;
using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A request to work out the discounts (and what else is due) of paying transactions on given dates.
    /// </summary>
    public class PaymentCalculateDiscounts<TItem> where TItem : PaymentCalculateDiscountsItem
    {
        public IEnumerable<TItem> Items { get; set; }
    }

    /// <summary>
    /// One transaction to pay on a date; RequestID names it in the response.
    /// </summary>
    public class PaymentCalculateDiscountsItem
    {
        public int RequestID { get; set; }

        public DateTime PaymentDate { get; set; }
    }
}
