/*
 * Builds the item price matrix queries. The primary-key lookup finds an item by GUID, and the list
 * query reads one row per price matrix line of each sold item, then narrows the rows by the filter
 * predicate and the OData filter.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class ItemPriceMatrixRepositoryQueryHelperEx
    {
        /// <summary>
        /// Guid.Parse throws FormatException on a key that is not a GUID.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<ItemEntity>(ItemFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The price matrix lines of the sold items, one row per line, by item, quantity and price level.
        /// </summary>
        private DynamicQuery<ItemPriceMatrixDto> ItemPriceMatricesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Inner joins keep only items that have a sold part and at least one matrix line. Rows
            // of one item share RecordId and UID, but each has its own LineId. The ordering puts
            // an item's rows together, by ascending quantity and then price level.
            var query = factory.Create()
                .From(factory.Item
                    .InnerJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId)
                    .InnerJoin(factory.SoldItemPriceMatrix).On(SoldItemPriceMatrixFields.SoldItemId == SoldItemFields.RecordId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new ItemPriceMatrixDto
                {
                    LineId = SoldItemPriceMatrixFields.RecordId.ToValue<int>(),
                    RecordId = ItemFields.RecordId.ToValue<int>(),
                    UID = ItemFields.Uid.ToValue<Guid>(),
                    ChangeCtr = SoldItemPriceMatrixFields.ChangeCtr.ToValue<byte[]>(),
                    Number = ItemFields.ItemNumber.ToValue<string>(),
                    Name = ItemFields.ItemName.ToValue<string>(),
                    Quantity = SoldItemPriceMatrixFields.Quantity.ToValue<float>(),
                    PriceLevelIndex = SoldItemPriceMatrixFields.PriceLevelId.ToValue<int>(),
                    PriceForQuantity = SoldItemPriceMatrixFields.PriceForQuantity.ToValue<decimal>()
                })
                .OrderBy(ItemFields.RecordId.Ascending(), SoldItemPriceMatrixFields.Quantity.Ascending(), SoldItemPriceMatrixFields.PriceLevelId.Ascending());
            // The filter predicate is ANDed first, and the OData where filter is appended last.
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
