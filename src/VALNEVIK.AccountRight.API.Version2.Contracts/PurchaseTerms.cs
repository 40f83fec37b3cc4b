using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The credit terms of a purchase order, with the dates they give and the early payment discount they give today.
    /// </summary>
    public class PurchaseTerms : Terms
    {
        public DateTime? DiscountExpiryDate { get; set; }

        public decimal Discount { get; set; }

        public decimal? DiscountForeign { get; set; }

        public DateTime? DueDate { get; set; }
    }
}
