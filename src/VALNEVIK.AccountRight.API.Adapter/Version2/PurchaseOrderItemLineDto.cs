using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The Purchase Order Item Line DTO.
    /// </summary>
    public class PurchaseOrderItemLineDto : PurchaseOrderLineDto
    {
        /// <summary>
        /// Gets or sets the job uid.
        /// </summary>
        public Guid? JobUid { get; set; }

        /// <summary>
        /// Gets or sets the job name.
        /// </summary>
        public String JobName { get; set; }

        /// <summary>
        /// Gets or sets the job number.
        /// </summary>
        public String JobNumber { get; set; }

        /// <summary>
        /// Gets or sets the item uid.
        /// </summary>
        public Guid? ItemUid { get; set; }

        /// <summary>
        /// Gets or sets the item name.
        /// </summary>
        public String ItemName { get; set; }

        /// <summary>
        /// Gets or sets the item number.
        /// </summary>
        public String ItemNumber { get; set; }

        /// <summary>
        /// Gets or sets the Location uid.
        /// </summary>
        public Guid? LocationUid { get; set; }

        /// <summary>
        /// Gets or sets the Location name.
        /// </summary>
        public String LocationName { get; set; }

        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        public string LocationIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the unit amount.
        /// </summary>
        public decimal? UnitAmount { get; set; }

        /// <summary>
        /// Gets or sets the unit amount foreign.
        /// </summary>
        public decimal? UnitAmountForeign { get; set; }

        /// <summary>
        /// Gets or sets the unit amount inclusive.
        /// </summary>
        public decimal? UnitAmountInclusive { get; set; }

        /// <summary>
        /// Gets or sets the unit amount inclusive foreign.
        /// </summary>
        public decimal? UnitAmountInclusiveForeign { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Gets or sets the received quantity.
        /// </summary>
        public decimal? ReceivedQuantity { get; set; }

        /// <summary>
        /// Gets or sets the discount percent.
        /// </summary>
        public decimal? DiscountPercent { get; set; }
    }
}
