/*
 * Carries a flat snapshot of one item's stored data: record number and UID, linked account, tax
 * code and image ids, buying and selling units and prices, stock and restocking settings, and
 * links to a supplier card and to default sell and receive locations. It only holds values and has
 * no behaviour, and its nullable members can be empty for a given item.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;
using System;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemDto
    {
        public int RecordId { get; set; }
        public Guid UID { get; set; }
        public int? ImageId { get; set; }
        public int? AssetAccountId { get; set; }
        public int? IncomeAccountId { get; set; }
        public int? CostOfSalesAccountId { get; set; }
        public int? ExpenseAccountId { get; set; }
        /// <summary>
        /// Kept as raw bytes; the price matrix code combines change counters like this with
        /// CreateAggregateRowVersion to detect concurrent edits.
        /// </summary>
        public byte[] ChangeCtr { get; set; }
        public string ItemNumber { get; set; }
        public string ItemName { get; set; }
        public bool IsInactive { get; set; }
        public string ItemDescription { get; set; }
        public bool UseItemDescriptionOnSalesPurchases { get; set; }
        public decimal? CurrentValueOnHandForPurchases { get; set; }
        public decimal? BaseSellingPrice { get; set; }
        /// <summary>
        /// Quantities and ratios use double while money amounts use decimal, so moving a value
        /// between them needs an explicit cast.
        /// </summary>
        public double? NumberItemsPerSellingUnit { get; set; }
        public int? InventoriedItemId { get; set; }
        public int? SoldItemId { get; set; }
        public int? PurchasedItemId { get; set; }
        public decimal? LastPurchasePrice { get; set; }
        public decimal? StandardCost { get; set; }
        public bool? StandardCostTaxInclusive { get; set; }
        public string BuyingUnitOfMeasure { get; set; }
        public double? ItemsPerBuyingUnit { get; set; }
        public int? BuyingTaxCodeId { get; set; }
        public double? MinimumLevelForRestockingAlert { get; set; }
        public CardLinkDto Supplier { get; set; }
        public string SupplierItemNumber { get; set; }
        public double? DefaultOrderQuantity { get; set; }
        public string SellingUnitOfMeasure { get; set; }
        public int? SellingTaxCodeId { get; set; }
        public bool? IsTaxInclusive { get; set; }
        public int? CalculateSalesTaxOn { get; set; }
        public int? PriceLevelIndex { get; set; }
        public DateTime LastModified { get; set; }
        public LocationLinkDto DefaultSellLocation { get; set; }
        public LocationLinkDto DefaultReceiveLocation { get; set; }
    }
}
