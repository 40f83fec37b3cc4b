// Stand-in for Huxley's generated LLBLGen classes of the Item table and the tables of an item's parts, prices, bill of
// materials, custom values and photo, and the order lines that name items (the fields that callers use).
using System;
using System.Runtime.CompilerServices;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public partial class ItemEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public Guid? Uid { get => GetValue<Guid?>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public DateTime LastModified { get => GetValue<DateTime>(); set => SetValue(value); }
        public string ItemNumber { get => GetValue<string>(); set => SetValue(value); }
        public string ItemName { get => GetValue<string>(); set => SetValue(value); }
        public string ItemDescription { get => GetValue<string>(); set => SetValue(value); }
        public bool IsInactive { get => GetValue<bool>(); set => SetValue(value); }
        public bool UseItemDescriptionOnSalesPurchases { get => GetValue<bool>(); set => SetValue(value); }
        public int? AssetAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? IncomeAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? CostOfSalesAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public int? ExpenseAccountId { get => GetValue<int?>(); set => SetValue(value); }
        public decimal NumberItemsPerSellingUnit { get => GetValue<decimal>(); set => SetValue(value); }
        public EntityCollection<ItemImageEntity> ItemImages => GetCollection<ItemImageEntity>();
        /// <summary>
        /// This stub finds the path by looking up the one entry in EntityRelations.All whose start
        /// entity is ItemEntity and whose navigator is "ItemImages". That entry is the Many
        /// relation from ItemImage.ItemId to Item.RecordId. Single throws if that entry is removed,
        /// renamed or listed twice. Generated LLBLGen code instead builds the path element directly
        /// from the entity's own relation object.
        /// </summary>
        public static IPrefetchPathElement2 PrefetchPathItemImages => EntityRelations.Path<ItemEntity>("ItemImages");
    }

    public partial class ItemImageEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ImageBinary { get => GetValue<byte[]>(); set => SetValue(value); }
    }

    public partial class SoldItemEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public decimal BaseSellingPrice { get => GetValue<decimal>(); set => SetValue(value); }
        public bool IsInclusive { get => GetValue<bool>(); set => SetValue(value); }
        public string SellingUnitOfMeasure { get => GetValue<string>(); set => SetValue(value); }
        public int? SellTaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public int CalcSalesTaxOn { get => GetValue<int>(); set => SetValue(value); }
        public int? TaxBasisPriceLevelId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class SoldItemPriceMatrixEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public byte[] ChangeCtr { get => GetValue<byte[]>(); set => SetValue(value); }
        public int SoldItemId { get => GetValue<int>(); set => SetValue(value); }
        public int PriceLevelId { get => GetValue<int>(); set => SetValue(value); }
        public double Quantity { get => GetValue<double>(); set => SetValue(value); }
        public decimal PriceForQuantity { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class PurchasedItemEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public decimal LastPurchasedPrice { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal StandardCost { get => GetValue<decimal>(); set => SetValue(value); }
        public bool StandardCostTaxInclusive { get => GetValue<bool>(); set => SetValue(value); }
        public string BuyingUnitOfMeasure { get => GetValue<string>(); set => SetValue(value); }
        public double? NumberItemsPerBuyingUnit { get => GetValue<double?>(); set => SetValue(value); }
        public int? BuyTaxCodeId { get => GetValue<int?>(); set => SetValue(value); }
        public double? RestockingAlertLevel { get => GetValue<double?>(); set => SetValue(value); }
        public int? SupplierId { get => GetValue<int?>(); set => SetValue(value); }
        public string SupplierItemNumber { get => GetValue<string>(); set => SetValue(value); }
        public double DefaultReorderQuantity { get => GetValue<double>(); set => SetValue(value); }
    }

    public partial class InventoriedItemEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public int? DefaultSellLocationId { get => GetValue<int?>(); set => SetValue(value); }
        public int? DefaultReceiveLocationId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class ItemAutoBuildEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int InventoriedItemId { get => GetValue<int>(); set => SetValue(value); }
        public double QuantityBuilt { get => GetValue<double>(); set => SetValue(value); }
    }

    public partial class ItemAutoBuildLineEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemAutoBuildId { get => GetValue<int>(); set => SetValue(value); }
        public int ComponentInventoriedItemId { get => GetValue<int>(); set => SetValue(value); }
        public double ComponentQuantity { get => GetValue<double>(); set => SetValue(value); }
    }

    public partial class ItemCustomFieldValueEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public int FieldIndex { get => GetValue<int>(); set => SetValue(value); }
        public string Value { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class InventoryCustomListValueEntity : EntityBase2
    {
        public int RecordId { get => GetValue<int>(); set => SetValue(value); }
        public int ItemId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomListValueId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class InventoryTransactionEntity
    {
        public int? LocationId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class PurchaseOrderLineEntity
    {
        public decimal UnitCount { get => GetValue<decimal>(); set => SetValue(value); }
    }
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses
{
    public static class ItemFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 Uid => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 LastModified => F();
        public static EntityField2 ItemNumber => F();
        public static EntityField2 ItemName => F();
        public static EntityField2 ItemDescription => F();
        public static EntityField2 IsInactive => F();
        public static EntityField2 UseItemDescriptionOnSalesPurchases => F();
        public static EntityField2 AssetAccountId => F();
        public static EntityField2 IncomeAccountId => F();
        public static EntityField2 CostOfSalesAccountId => F();
        public static EntityField2 ExpenseAccountId => F();
        public static EntityField2 NumberItemsPerSellingUnit => F();
        /// <summary>
        /// Each access builds a new field from only the calling property's name (through
        /// CallerMemberName) and the entity type, so a property's name here is the field name that
        /// queries get. Generated LLBLGen classes instead create each field from a generated
        /// field-index value through the library's field factory.
        /// </summary>
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemEntity));
    }

    public static class ItemImageFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 ImageBinary => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemImageEntity));
    }

    public static class SoldItemFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 BaseSellingPrice => F();
        public static EntityField2 IsInclusive => F();
        public static EntityField2 SellingUnitOfMeasure => F();
        public static EntityField2 SellTaxCodeId => F();
        public static EntityField2 CalcSalesTaxOn => F();
        public static EntityField2 TaxBasisPriceLevelId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SoldItemEntity));
    }

    public static class SoldItemPriceMatrixFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ChangeCtr => F();
        public static EntityField2 SoldItemId => F();
        public static EntityField2 PriceLevelId => F();
        public static EntityField2 Quantity => F();
        public static EntityField2 PriceForQuantity => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(SoldItemPriceMatrixEntity));
    }

    public static class PurchasedItemFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 LastPurchasedPrice => F();
        public static EntityField2 StandardCost => F();
        public static EntityField2 StandardCostTaxInclusive => F();
        public static EntityField2 BuyingUnitOfMeasure => F();
        public static EntityField2 NumberItemsPerBuyingUnit => F();
        public static EntityField2 BuyTaxCodeId => F();
        public static EntityField2 RestockingAlertLevel => F();
        public static EntityField2 SupplierId => F();
        public static EntityField2 SupplierItemNumber => F();
        public static EntityField2 DefaultReorderQuantity => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(PurchasedItemEntity));
    }

    public static class InventoriedItemFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 DefaultSellLocationId => F();
        public static EntityField2 DefaultReceiveLocationId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(InventoriedItemEntity));
    }

    public static class ItemAutoBuildFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 InventoriedItemId => F();
        public static EntityField2 QuantityBuilt => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemAutoBuildEntity));
    }

    public static class ItemAutoBuildLineFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemAutoBuildId => F();
        public static EntityField2 ComponentInventoriedItemId => F();
        public static EntityField2 ComponentQuantity => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemAutoBuildLineEntity));
    }

    public static class ItemCustomFieldValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 FieldIndex => F();
        public static EntityField2 Value => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(ItemCustomFieldValueEntity));
    }

    public static class InventoryCustomListValueFields
    {
        public static EntityField2 RecordId => F();
        public static EntityField2 ItemId => F();
        public static EntityField2 CustomListValueId => F();
        private static EntityField2 F([CallerMemberName] string name = null) => new EntityField2(name, typeof(InventoryCustomListValueEntity));
    }
}
