/*
 * Works out an item's quantity-weighted average cost from all of its inventory transactions,
 * fetched in one join of InventoryTransaction to Item by the item's UID and then summed in memory.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public partial class SurrogateKeyHelper
    {
        /// <summary>
        /// One transaction's quantity and unit cost, the only two values the average needs.
        /// </summary>
        private class ItemStockDto
        {
            public decimal Quantity { get; set; }

            public decimal UnitCost { get; set; }
        }

        /// <summary>
        /// The average cost of the item on hand: the value of its inventory transactions (quantity times unit cost) over
        /// their quantity; 0 when none is on hand.
        /// </summary>
        public decimal GetAverageCostOfItem(ApiCompanyFile companyFile, Guid itemUid)
        {
            using (var adapter = new ApiAdapter(companyFile))
            {
                var factory = new QueryFactory();
                var query = factory.Create()
                    .From(factory.InventoryTransaction.InnerJoin(factory.Item).On(ItemFields.RecordId == InventoryTransactionFields.ItemId))
                    .Select(() => new ItemStockDto
                    {
                        Quantity = InventoryTransactionFields.Quantity.ToValue<decimal>(),
                        UnitCost = InventoryTransactionFields.UnitCost.ToValue<decimal>()
                    })
                    .Where(ItemFields.Uid == itemUid);
                var transactions = adapter.FetchQuery(query);
                var quantity = transactions.Sum(t => t.Quantity);
                // Each transaction's cost is weighted by its quantity. For example, 10 at 2 and 5
                // at 4 give (20 + 20) / 15 = 2.6667. Negative quantities lower both sums. No rows,
                // or a total quantity of zero or below, returns 0, which avoids division by zero.
                // No date filter applies, so every transaction of the item counts.
                return quantity > 0 ? transactions.Sum(t => t.Quantity * t.UnitCost) / quantity : 0m;
            }
        }
    }
}
