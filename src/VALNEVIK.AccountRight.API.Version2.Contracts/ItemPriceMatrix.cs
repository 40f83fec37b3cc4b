using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The selling prices of a sold item (UID is the item's) by quantity and price level; RowVersion is made of its lines'.
    /// </summary>
    public class ItemPriceMatrix : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public ItemLink Item { get; set; }

        public List<SellingPrice> SellingPrices { get; set; }
    }
}
