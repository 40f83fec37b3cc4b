/*
 * Builds the item queries. A main query reads each item with its sold, bought and inventoried
 * parts, supplier, image and default locations; separate queries, each taking an item predicate,
 * read per-item figures whose rows carry the item record id. The main query is narrowed by the
 * filter predicate and the OData filter, while the per-item queries have neither OData joins nor
 * filter, so their predicate alone picks the items. On-order, committed and on-hand quantities are
 * SUMs grouped by item, and location stock is grouped by item and location. Custom values,
 * inventory pools and bill-of-materials rows come one per source row.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The queries of the items: the items with their sold, bought and inventoried parts, and per item (of those the
    /// predicate on ItemFields.RecordId selects) the quantities on order and committed, custom field and list values,
    /// quantity on hand (also per location), the inventory transactions that make its value on hand, and its bill of
    /// materials.
    /// </summary>
    internal partial class ItemRepositoryQueryHelperEx
    {
        /// <summary>
        /// Each joined table gets its own alias, so that tables joined more than once do not clash:
        /// Location for selling and receiving, and InventoriedItem and Item in the bill of
        /// materials. Every field must carry the alias of the join it reads.
        /// </summary>
        private const string AliasSold = "ItemSold";
        private const string AliasBought = "ItemBought";
        private const string AliasInventoried = "ItemInventoried";
        /// <summary>
        /// The supplier card is reached through the bought part's SupplierId, not through the item
        /// itself.
        /// </summary>
        private const string AliasSupplier = "ItemSupplier";
        /// <summary>
        /// ItemImage is joined by item id; ImageId is its record id, and it is null for an item
        /// without an image.
        /// </summary>
        private const string AliasImage = "ItemPhoto";
        private const string AliasSellLocation = "ItemSellLocation";
        private const string AliasReceiveLocation = "ItemReceiveLocation";
        /// <summary>
        /// The component's inventoried part and its item are joined a second time in the bill of
        /// materials, beside the built item's unaliased joins.
        /// </summary>
        private const string AliasComponent = "ItemComponent";
        private const string AliasComponentItem = "ItemComponentItem";

        /// <summary>
        /// Guid.Parse throws FormatException on a key that is not a GUID.
        /// </summary>
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return Common.Extensions.PrimaryKeyQuery<ItemEntity>(ItemFields.Uid == Guid.Parse(surrogateKey));
        }

        private DynamicQuery<ItemDto> ItemsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Every join is a left join, so an item that is not sold, bought or inventoried still
            // returns, with that part's fields null. The supplier hangs off the bought part and
            // the two default locations off the inventoried part, so they are null whenever that
            // part is missing. The Supplier and location DTOs are built for every row, with a null
            // UID when nothing joined.
            var query = factory.Create()
                .From(factory.Item
                    .LeftJoin(factory.SoldItem.As(AliasSold)).On(SoldItemFields.ItemId.SetObjectAlias(AliasSold) == ItemFields.RecordId)
                    .LeftJoin(factory.PurchasedItem.As(AliasBought)).On(PurchasedItemFields.ItemId.SetObjectAlias(AliasBought) == ItemFields.RecordId)
                    .LeftJoin(factory.InventoriedItem.As(AliasInventoried)).On(InventoriedItemFields.ItemId.SetObjectAlias(AliasInventoried) == ItemFields.RecordId)
                    .LeftJoin(factory.Card.As(AliasSupplier)).On(CardFields.RecordId.SetObjectAlias(AliasSupplier) == PurchasedItemFields.SupplierId.SetObjectAlias(AliasBought))
                    .LeftJoin(factory.ItemImage.As(AliasImage)).On(ItemImageFields.ItemId.SetObjectAlias(AliasImage) == ItemFields.RecordId)
                    .LeftJoin(factory.Location.As(AliasSellLocation)).On(LocationFields.RecordId.SetObjectAlias(AliasSellLocation) == InventoriedItemFields.DefaultSellLocationId.SetObjectAlias(AliasInventoried))
                    .LeftJoin(factory.Location.As(AliasReceiveLocation)).On(LocationFields.RecordId.SetObjectAlias(AliasReceiveLocation) == InventoriedItemFields.DefaultReceiveLocationId.SetObjectAlias(AliasInventoried))
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new ItemDto
                {
                    RecordId = ItemFields.RecordId.ToValue<int>(),
                    UID = ItemFields.Uid.ToValue<Guid>(),
                    ChangeCtr = ItemFields.ChangeCtr.ToValue<byte[]>(),
                    LastModified = ItemFields.LastModified.ToValue<DateTime>(),
                    ItemNumber = ItemFields.ItemNumber.ToValue<string>(),
                    ItemName = ItemFields.ItemName.ToValue<string>(),
                    ItemDescription = ItemFields.ItemDescription.ToValue<string>(),
                    IsInactive = ItemFields.IsInactive.ToValue<bool>(),
                    UseItemDescriptionOnSalesPurchases = ItemFields.UseItemDescriptionOnSalesPurchases.ToValue<bool>(),
                    AssetAccountId = ItemFields.AssetAccountId.ToValue<int?>(),
                    IncomeAccountId = ItemFields.IncomeAccountId.ToValue<int?>(),
                    CostOfSalesAccountId = ItemFields.CostOfSalesAccountId.ToValue<int?>(),
                    ExpenseAccountId = ItemFields.ExpenseAccountId.ToValue<int?>(),
                    NumberItemsPerSellingUnit = ItemFields.NumberItemsPerSellingUnit.ToValue<double?>(),
                    ImageId = ItemImageFields.RecordId.SetObjectAlias(AliasImage).ToValue<int?>(),
                    SoldItemId = SoldItemFields.RecordId.SetObjectAlias(AliasSold).ToValue<int?>(),
                    BaseSellingPrice = SoldItemFields.BaseSellingPrice.SetObjectAlias(AliasSold).ToValue<decimal?>(),
                    IsTaxInclusive = SoldItemFields.IsInclusive.SetObjectAlias(AliasSold).ToValue<bool?>(),
                    SellingUnitOfMeasure = SoldItemFields.SellingUnitOfMeasure.SetObjectAlias(AliasSold).ToValue<string>(),
                    SellingTaxCodeId = SoldItemFields.SellTaxCodeId.SetObjectAlias(AliasSold).ToValue<int?>(),
                    CalculateSalesTaxOn = SoldItemFields.CalcSalesTaxOn.SetObjectAlias(AliasSold).ToValue<int?>(),
                    PriceLevelIndex = SoldItemFields.TaxBasisPriceLevelId.SetObjectAlias(AliasSold).ToValue<int?>(),
                    PurchasedItemId = PurchasedItemFields.RecordId.SetObjectAlias(AliasBought).ToValue<int?>(),
                    LastPurchasePrice = PurchasedItemFields.LastPurchasedPrice.SetObjectAlias(AliasBought).ToValue<decimal?>(),
                    StandardCost = PurchasedItemFields.StandardCost.SetObjectAlias(AliasBought).ToValue<decimal?>(),
                    StandardCostTaxInclusive = PurchasedItemFields.StandardCostTaxInclusive.SetObjectAlias(AliasBought).ToValue<bool?>(),
                    BuyingUnitOfMeasure = PurchasedItemFields.BuyingUnitOfMeasure.SetObjectAlias(AliasBought).ToValue<string>(),
                    ItemsPerBuyingUnit = PurchasedItemFields.NumberItemsPerBuyingUnit.SetObjectAlias(AliasBought).ToValue<double?>(),
                    BuyingTaxCodeId = PurchasedItemFields.BuyTaxCodeId.SetObjectAlias(AliasBought).ToValue<int?>(),
                    MinimumLevelForRestockingAlert = PurchasedItemFields.RestockingAlertLevel.SetObjectAlias(AliasBought).ToValue<double?>(),
                    SupplierItemNumber = PurchasedItemFields.SupplierItemNumber.SetObjectAlias(AliasBought).ToValue<string>(),
                    DefaultOrderQuantity = PurchasedItemFields.DefaultReorderQuantity.SetObjectAlias(AliasBought).ToValue<double?>(),
                    Supplier = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasSupplier).ToValue<Guid?>(),
                        RecordId = CardFields.RecordId.SetObjectAlias(AliasSupplier).ToValue<int?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSupplier).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSupplier).ToValue<string>()
                    },
                    InventoriedItemId = InventoriedItemFields.RecordId.SetObjectAlias(AliasInventoried).ToValue<int?>(),
                    DefaultSellLocation = new LocationLinkDto
                    {
                        UID = LocationFields.Uid.SetObjectAlias(AliasSellLocation).ToValue<Guid?>(),
                        Identifier = LocationFields.Identifier.SetObjectAlias(AliasSellLocation).ToValue<string>(),
                        Name = LocationFields.Name.SetObjectAlias(AliasSellLocation).ToValue<string>()
                    },
                    DefaultReceiveLocation = new LocationLinkDto
                    {
                        UID = LocationFields.Uid.SetObjectAlias(AliasReceiveLocation).ToValue<Guid?>(),
                        Identifier = LocationFields.Identifier.SetObjectAlias(AliasReceiveLocation).ToValue<string>(),
                        Name = LocationFields.Name.SetObjectAlias(AliasReceiveLocation).ToValue<string>()
                    }
                });
            // The filter predicate is ANDed first, and the OData where filter is appended last, on
            // top of the joins that AppendODataRelatedJoins added to the From clause.
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }

        /// <summary>The quantities of the items on purchase orders, by item record id.</summary>
        private static DynamicQuery<KeyValuePair<int, decimal>> GetItemsOnOrderQuery(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Sums UnitCount over the item's purchase order lines, grouped by item, so lines of 5
            // and 3 give 8. An item on no purchase order line has no row rather than a zero.
            return factory.Create()
                .From(factory.PurchaseOrderLine.InnerJoin(factory.Item).On(ItemFields.RecordId == PurchaseOrderLineFields.ItemId))
                .Select(() => new KeyValuePair<int, decimal>(ItemFields.RecordId.ToValue<int>(), new DbFunctionCall("SUM({0})", PurchaseOrderLineFields.UnitCount).ToValue<decimal>()))
                .Where(itemPredicate)
                .GroupBy(ItemFields.RecordId);
        }

        /// <summary>The quantities of the items on sale orders (committed to customers), by item record id.</summary>
        private static DynamicQuery<KeyValuePair<int, decimal>> GetCommittedItemsQuery(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Has the same shape over sale order lines: the sum of their UnitCount per item, with
            // no row for an item on no sale order.
            return factory.Create()
                .From(factory.SaleOrderLine.InnerJoin(factory.Item).On(ItemFields.RecordId == SaleOrderLineFields.ItemId))
                .Select(() => new KeyValuePair<int, decimal>(ItemFields.RecordId.ToValue<int>(), new DbFunctionCall("SUM({0})", SaleOrderLineFields.UnitCount).ToValue<decimal>()))
                .Where(itemPredicate)
                .GroupBy(ItemFields.RecordId);
        }

        private static DynamicQuery<CustomFieldValueDto> GetCustomFieldValuesQuery(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Returns one row per stored custom field value of each item, so an item with no
            // values has no rows; FieldIndex is read as nullable.
            return factory.Create()
                .From(factory.ItemCustomFieldValue.InnerJoin(factory.Item).On(ItemFields.RecordId == ItemCustomFieldValueFields.ItemId))
                .Select(() => new CustomFieldValueDto
                {
                    ItemId = ItemFields.RecordId.ToValue<int>(),
                    FieldIndex = ItemCustomFieldValueFields.FieldIndex.ToValue<int?>(),
                    Value = ItemCustomFieldValueFields.Value.ToValue<string>()
                })
                .Where(itemPredicate);
        }

        private static DynamicQuery<CustomListValueDto> GetCustomListValuesQuery(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Each value is joined up to its list, and only lists of the inventory item type are
            // kept; the item predicate is combined with that condition by And. The inner joins
            // drop an entry whose value or list record is missing.
            return factory.Create()
                .From(factory.InventoryCustomListValue
                    .InnerJoin(factory.Item).On(ItemFields.RecordId == InventoryCustomListValueFields.ItemId)
                    .InnerJoin(factory.CustomListValue).On(CustomListValueFields.RecordId == InventoryCustomListValueFields.CustomListValueId)
                    .InnerJoin(factory.CustomList).On(CustomListFields.RecordId == CustomListValueFields.CustomListRecordId))
                .Select(() => new CustomListValueDto
                {
                    ItemId = ItemFields.RecordId.ToValue<int>(),
                    ListIndex = CustomListFields.ListIndex.ToValue<int>(),
                    Name = CustomListFields.ListName.ToValue<string>(),
                    Value = CustomListValueFields.Value.ToValue<string>()
                })
                .Where(itemPredicate.And(CustomListFields.ListType == (int)CustomListType.InventoryItemCustomList));
        }

        /// <summary>The quantity of each item on hand: the sum of its inventory transactions' quantities.</summary>
        private static DynamicQuery<KeyValuePair<int, double>> GetQuantityOnHand(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Quantities are summed as stored, so transactions of 10 and -4 give 6. An item with
            // no inventory transaction has no row.
            return factory.Create()
                .From(factory.InventoryTransaction.InnerJoin(factory.Item).On(ItemFields.RecordId == InventoryTransactionFields.ItemId))
                .Select(() => new KeyValuePair<int, double>(ItemFields.RecordId.ToValue<int>(), new DbFunctionCall("SUM({0})", InventoryTransactionFields.Quantity).ToValue<double>()))
                .Where(itemPredicate)
                .GroupBy(ItemFields.RecordId);
        }

        /// <summary>The quantity of each item on hand at each location its inventory transactions name.</summary>
        private static DynamicQuery<Tuple<int, ItemLocationDetails>> GetStockInformationAtLocations(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Transactions are grouped per item and location, then ordered by item and location
            // identifier, so each item's locations come together. The inner join on Location drops
            // transactions that name no location. Each row's QuantityOnHand is the SUM for that
            // item at that location, so 6 in one place and 2 in another give two rows for the
            // item.
            return factory.Create()
                .From(factory.InventoryTransaction
                    .InnerJoin(factory.Item).On(ItemFields.RecordId == InventoryTransactionFields.ItemId)
                    .InnerJoin(factory.Location).On(LocationFields.RecordId == InventoryTransactionFields.LocationId))
                .Select(() => Tuple.Create(ItemFields.RecordId.ToValue<int>(), new ItemLocationDetails
                {
                    Location = new LocationLink
                    {
                        UID = LocationFields.Uid.ToValue<Guid>(),
                        Identifier = LocationFields.Identifier.ToValue<string>(),
                        Name = LocationFields.Name.ToValue<string>()
                    },
                    QuantityOnHand = new DbFunctionCall("SUM({0})", InventoryTransactionFields.Quantity).ToValue<double>()
                }))
                .Where(itemPredicate)
                .GroupBy(ItemFields.RecordId, LocationFields.RecordId)
                .OrderBy(ItemFields.RecordId.Ascending(), LocationFields.Identifier.Ascending());
        }

        /// <summary>The inventory transactions of the items, each a pool of items on hand at its unit cost.</summary>
        private static DynamicQuery<InventoryPoolItemDto> GetCurrentRemainingPoolItemsOnHand(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // No grouping is done: each transaction is its own pool, carrying the quantity and
            // unit cost it was recorded with, and Type is left at its default. Pools of 4 at 2.50
            // and 2 at 3.00 are worth 10.00 + 6.00 = 16.00 in all.
            return factory.Create()
                .From(factory.InventoryTransaction.InnerJoin(factory.Item).On(ItemFields.RecordId == InventoryTransactionFields.ItemId))
                .Select(() => new InventoryPoolItemDto
                {
                    ItemId = ItemFields.RecordId.ToValue<int>(),
                    Quantity = InventoryTransactionFields.Quantity.ToValue<decimal?>(),
                    ActualCost = InventoryTransactionFields.UnitCost.ToValue<decimal?>()
                })
                .Where(itemPredicate);
        }

        /// <summary>The bill of materials of the inventoried items, one row per component (or one without for none).</summary>
        private static DynamicQuery<KeyValuePair<int, BomLineDto>> GetBillsOfMaterials(IPredicate itemPredicate)
        {
            var factory = new QueryFactory();
            // Starts from the auto-build record, so only items that have one appear; its lines and
            // their component items are left joined. The key is the built item's record id, and
            // BuiltItemQuantity repeats on each of its rows. Component fields come from the
            // aliased joins, so with no lines ComponentItemQuantity and the link fields are null.
            return factory.Create()
                .From(factory.ItemAutoBuild
                    .InnerJoin(factory.InventoriedItem).On(InventoriedItemFields.RecordId == ItemAutoBuildFields.InventoriedItemId)
                    .InnerJoin(factory.Item).On(ItemFields.RecordId == InventoriedItemFields.ItemId)
                    .LeftJoin(factory.ItemAutoBuildLine).On(ItemAutoBuildLineFields.ItemAutoBuildId == ItemAutoBuildFields.RecordId)
                    .LeftJoin(factory.InventoriedItem.As(AliasComponent)).On(InventoriedItemFields.RecordId.SetObjectAlias(AliasComponent) == ItemAutoBuildLineFields.ComponentInventoriedItemId)
                    .LeftJoin(factory.Item.As(AliasComponentItem)).On(ItemFields.RecordId.SetObjectAlias(AliasComponentItem) == InventoriedItemFields.ItemId.SetObjectAlias(AliasComponent)))
                .Select(() => new KeyValuePair<int, BomLineDto>(ItemFields.RecordId.ToValue<int>(), new BomLineDto
                {
                    BuiltItemQuantity = ItemAutoBuildFields.QuantityBuilt.ToValue<double>(),
                    ComponentItemQuantity = ItemAutoBuildLineFields.ComponentQuantity.ToValue<double?>(),
                    ComponentItemLink = new ItemLinkDto
                    {
                        UID = ItemFields.Uid.SetObjectAlias(AliasComponentItem).ToValue<Guid?>(),
                        Number = ItemFields.ItemNumber.SetObjectAlias(AliasComponentItem).ToValue<string>(),
                        Name = ItemFields.ItemName.SetObjectAlias(AliasComponentItem).ToValue<string>()
                    }
                }))
                .Where(itemPredicate);
        }
    }

    /// <summary>What a pool of an item on hand is of.</summary>
    internal enum InventoryPoolItemTypeDto
    {
        /// <summary>
        /// Item is the first member and so the default value; GetCurrentRemainingPoolItemsOnHand
        /// sets no Type, so its pools read as Item.
        /// </summary>
        Item,
        Service
    }

    /// <summary>A pool of an item on hand: Quantity of it at ActualCost each.</summary>
    internal class InventoryPoolItemDto
    {
        public int ItemId { get; set; }

        /// <summary>
        /// Nullable because the query projects the column as decimal?; a pool of 4 at 2.50 is worth
        /// 4 × 2.50 = 10.00.
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// The unit cost of the pool, projected from the transaction's UnitCost.
        /// </summary>
        public decimal? ActualCost { get; set; }

        public InventoryPoolItemTypeDto Type { get; set; }
    }
}
