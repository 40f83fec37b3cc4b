// Stand-in for Huxley's item business objects (an item and its parts, price matrix lines, bill of materials, custom
// field values, photo) and its inventory journal objects (adjustments and builds with their lines).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Services.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    /// <summary>A price of a sold item for a quantity and price level (a SoldItemPriceMatrix row).</summary>
    public class SoldItemPriceMatrixLine
    {
        public int SoldItemId { get; set; }

        /// <summary>The price level, 1 to 6.</summary>
        public int PriceLevelId { get; set; }

        /// <summary>The price applies to quantities over this one.</summary>
        public double Quantity { get; set; }

        public decimal PriceForQuantity { get; set; }

        /// <summary>The row's change counter; null until saved.</summary>
        public byte[] ChangeCtr { get; set; }
    }

    internal sealed class ItemObject : BusinessObjectBase, ISAPIItem
    {
        public bool IsNew => Id == 0;

        public string ItemNumber { get; set; }

        public string ItemName { get; set; }

        public string ItemDescription { get; set; }

        public bool IsInactive { get; set; }

        public bool UseItemDescriptionOnSalesPurchases { get; set; }

        public int? AssetAccountId { get; set; }

        public int? IncomeAccountId { get; set; }

        public int? CostOfSalesAccountId { get; set; }

        public int? ExpenseAccountId { get; set; }

        public bool IsInventoried => InventoriedItem != null;

        public PurchasedItemObject PurchasedItem { get; set; }

        public SoldItemObject SoldItem { get; set; }

        public InventoriedItemObject InventoriedItem { get; set; }

        IPurchasedItem IItem.PurchasedItem => PurchasedItem;

        ISoldItem IItem.SoldItem => SoldItem;

        IInventoriedItem IItem.InventoriedItem => InventoriedItem;

        public ICollection<int> CustomListValues { get; } = new List<int>();

        public ICollection<IItemCustomFieldValue> CustomFieldValues { get; } = new List<IItemCustomFieldValue>();
    }

    internal sealed class PurchasedItemObject : IPurchasedItem
    {
        public int? BuyTaxCodeId { get; set; }

        public decimal StandardCost { get; set; }

        public bool StandardCostTaxInclusive { get; set; }

        public string BuyingUnitOfMeasure { get; set; }

        public double? NumberItemsPerBuyingUnit { get; set; }

        public double? RestockingAlertLevel { get; set; }

        public double DefaultReorderQuantity { get; set; }

        public int? SupplierId { get; set; }

        public string SupplierItemNumber { get; set; }

        /// <summary>The price last paid (read; purchases set it).</summary>
        public decimal LastPurchasedPrice { get; set; }
    }

    internal sealed class SoldItemObject : ISoldItem
    {
        public int Id { get; set; }

        public decimal BaseSellingPrice { get; set; }

        public bool IsInclusive { get; set; }

        public string SellingUnitOfMeasure { get; set; }

        public double? NumberItemsPerSellingUnit { get; set; }

        public int? SellTaxCodeId { get; set; }

        public CalculateSalesTaxOn CalcSalesTaxOn { get; set; }

        public int? TaxBasisPriceLevelId { get; set; }

        public ICollection<SoldItemPriceMatrixLine> PriceMatrix { get; } = new List<SoldItemPriceMatrixLine>();
    }

    internal sealed class InventoriedItemObject : IInventoriedItem
    {
        public IItemAutoBuild ItemAutoBuild { get; set; }
    }

    internal sealed class ItemAutoBuildObject : IItemAutoBuild
    {
        public double QuantityBuilt { get; set; }

        public ICollection<IItemAutoBuildLine> ItemAutoBuildLine { get; } = new List<IItemAutoBuildLine>();
    }

    internal sealed class ItemAutoBuildLineObject : IItemAutoBuildLine
    {
        public int ComponentInventoriedItemId { get; set; }

        public double ComponentQuantity { get; set; }
    }

    internal sealed class ItemCustomFieldValueObject : IItemCustomFieldValue
    {
        public int Index { get; set; }

        public string Value { get; set; }
    }

    internal sealed class ItemImageObject : IItemImage
    {
        public ItemImageObject(int itemId)
        {
            ItemId = itemId;
        }

        public int ItemId { get; }

        public System.Drawing.Image ItemImage { get; set; }
    }

    internal abstract class InventoryEventObject<TLine> : BusinessObjectBase, IInventoryEvent<TLine> where TLine : IInventoryEventLine
    {
        public string Description { get; set; }

        public DateTime DateOccurred { get; set; }

        public bool DateOccurredIs13Period { get; set; }

        public string Memo { get; set; }

        public int? CategoryId { get; set; }

        public IList<TLine> Lines { get; } = new List<TLine>();
    }

    internal abstract class InventoryEventLineObject : BusinessObjectBase, IInventoryEventLine
    {
        public string Description { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal UnitCount { get; set; }

        public decimal UnitAmount { get; set; }

        public int ItemId { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public int? LocationId { get; set; }
    }

    internal sealed class InventoryAdjustmentEventObject : InventoryEventObject<IInventoryAdjustmentEventLine>, IInventoryAdjustmentEvent
    {
    }

    internal sealed class InventoryAdjustmentEventLineObject : InventoryEventLineObject, IInventoryAdjustmentEventLine
    {
    }

    internal sealed class BuildItemEventObject : InventoryEventObject<IBuildItemEventLine>, IBuildItemEvent
    {
    }

    internal sealed class BuildItemEventLineObject : InventoryEventLineObject, IBuildItemEventLine
    {
    }
}
