// Stand-in for Huxley's item business objects: an item with its bought, sold and inventoried parts, its price matrix,
// bill of materials (auto build), custom field values and photo; and the inventory events (adjustments and builds).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>What a sold item's tax is worked out on (SoldItem.CalcSalesTaxOn).</summary>
    public enum CalculateSalesTaxOn
    {
        UsePriceLevel = 0,
        CurrencyValue = 1,
        PercentageOfTotal = 2,
        Price = 3,
        Cost = 4
    }

    public interface IItem : IAggregateRoot
    {
        /// <summary>True until the item is saved.</summary>
        bool IsNew { get; }

        string ItemNumber { get; set; }

        string ItemName { get; set; }

        string ItemDescription { get; set; }

        bool IsInactive { get; set; }

        bool UseItemDescriptionOnSalesPurchases { get; set; }

        /// <summary>Record ids of the accounts; null for none.</summary>
        int? AssetAccountId { get; set; }

        int? IncomeAccountId { get; set; }

        int? CostOfSalesAccountId { get; set; }

        int? ExpenseAccountId { get; set; }

        /// <summary>True when the item has its inventoried part.</summary>
        bool IsInventoried { get; }

        /// <summary>The parts of a bought, sold or inventoried item; null when it is not (see the item service's MakeXxx).</summary>
        IPurchasedItem PurchasedItem { get; }

        ISoldItem SoldItem { get; }

        IInventoriedItem InventoriedItem { get; }

        /// <summary>Record ids of the custom list values chosen for the item.</summary>
        ICollection<int> CustomListValues { get; }

        ICollection<IItemCustomFieldValue> CustomFieldValues { get; }
    }

    public interface IPurchasedItem
    {
        int? BuyTaxCodeId { get; set; }

        decimal StandardCost { get; set; }

        bool StandardCostTaxInclusive { get; set; }

        string BuyingUnitOfMeasure { get; set; }

        double? NumberItemsPerBuyingUnit { get; set; }

        double? RestockingAlertLevel { get; set; }

        double DefaultReorderQuantity { get; set; }

        /// <summary>Card record id of the supplier restocked from; null for none.</summary>
        int? SupplierId { get; set; }

        string SupplierItemNumber { get; set; }
    }

    public interface ISoldItem
    {
        /// <summary>The record id of the sold part (SoldItem row); 0 until saved.</summary>
        int Id { get; }

        decimal BaseSellingPrice { get; set; }

        bool IsInclusive { get; set; }

        string SellingUnitOfMeasure { get; set; }

        double? NumberItemsPerSellingUnit { get; set; }

        int? SellTaxCodeId { get; set; }

        CalculateSalesTaxOn CalcSalesTaxOn { get; set; }

        /// <summary>The price level (1 to 6) the tax is worked out on when CalcSalesTaxOn is UsePriceLevel.</summary>
        int? TaxBasisPriceLevelId { get; set; }

        ICollection<BusinessLayer.Entities.SoldItemPriceMatrixLine> PriceMatrix { get; }
    }

    public interface IInventoriedItem
    {
        /// <summary>The item's bill of materials; null for none.</summary>
        IItemAutoBuild ItemAutoBuild { get; set; }
    }

    public interface IItemAutoBuild
    {
        double QuantityBuilt { get; set; }

        ICollection<IItemAutoBuildLine> ItemAutoBuildLine { get; }
    }

    public interface IItemAutoBuildLine
    {
        /// <summary>Record id of the component's inventoried part (InventoriedItem row).</summary>
        int ComponentInventoriedItemId { get; set; }

        double ComponentQuantity { get; set; }
    }

    public interface IItemCustomFieldValue
    {
        /// <summary>The custom field's index, from 0.</summary>
        int Index { get; set; }

        string Value { get; set; }
    }

    /// <summary>An item's photo (its ItemImage row).</summary>
    public interface IItemImage
    {
        int ItemId { get; }

        System.Drawing.Image ItemImage { get; set; }
    }

    /// <summary>An inventory journal: lines that move items in or out; Description is its journal number.</summary>
    public interface IInventoryEvent<TLine> : IAggregateRoot where TLine : IInventoryEventLine
    {
        System.Guid? UID { get; }

        /// <summary>The journal number; a blank one gets the next number.</summary>
        string Description { get; set; }

        System.DateTime DateOccurred { get; set; }

        bool DateOccurredIs13Period { get; set; }

        string Memo { get; set; }

        int? CategoryId { get; set; }

        IList<TLine> Lines { get; }
    }

    /// <summary>A line of an inventory journal: UnitCount of the item (negative: taken out) at UnitAmount, TotalAmount in all.</summary>
    public interface IInventoryEventLine : IBusinessObjectLine
    {
        string Description { get; set; }

        decimal TotalAmount { get; set; }

        decimal UnitCount { get; set; }

        decimal UnitAmount { get; set; }

        int ItemId { get; set; }

        int? AccountId { get; set; }

        int? JobId { get; set; }

        int? LocationId { get; set; }
    }

    public interface IInventoryAdjustmentEventLine : IInventoryEventLine
    {
    }

    public interface IInventoryAdjustmentEvent : IInventoryEvent<IInventoryAdjustmentEventLine>
    {
    }

    public interface IBuildItemEventLine : IInventoryEventLine
    {
    }

    public interface IBuildItemEvent : IInventoryEvent<IBuildItemEventLine>
    {
    }
}
