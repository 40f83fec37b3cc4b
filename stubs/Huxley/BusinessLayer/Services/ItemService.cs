// Stand-in for Huxley's item service and item container service. Rows read and written per item:
//   Item            {RecordId, Uid, ChangeCtr, LastModified, ItemNumber, ItemName, ItemDescription, IsInactive,
//                    UseItemDescriptionOnSalesPurchases, AssetAccountId, IncomeAccountId, CostOfSalesAccountId,
//                    ExpenseAccountId, NumberItemsPerSellingUnit (the sold part's; null when not sold)}
//   Transactable    {RecordId (the item's), Uid, IsActive, IsInventoried, TaxableSale, TaxableSaleId (selling tax code),
//                    TaxablePurchase, TaxablePurchaseId (buying tax code), BuyingDefaultExpenseAccountId}: what a
//                    transaction line reads of an item (the adapter's item keys map); a new item's RecordId is free in both
//   SoldItem        {RecordId, ItemId, BaseSellingPrice, IsInclusive, SellingUnitOfMeasure, SellTaxCodeId, CalcSalesTaxOn
//                    (CalculateSalesTaxOn), TaxBasisPriceLevelId}: one row when the item is sold
//   SoldItemPriceMatrix {RecordId, ChangeCtr, SoldItemId, PriceLevelId (1 to 6), Quantity, PriceForQuantity}: its prices
//   PurchasedItem   {RecordId, ItemId, LastPurchasedPrice (kept; purchases set it), StandardCost, StandardCostTaxInclusive,
//                    BuyingUnitOfMeasure, NumberItemsPerBuyingUnit, BuyTaxCodeId, RestockingAlertLevel, SupplierId,
//                    SupplierItemNumber, DefaultReorderQuantity}: one row when the item is bought
//   InventoriedItem {RecordId, ItemId, DefaultSellLocationId, DefaultReceiveLocationId (a new one's: the default location)}:
//                    one row when the item is inventoried; its bill of materials:
//   ItemAutoBuild   {RecordId, InventoriedItemId, QuantityBuilt}, ItemAutoBuildLine {RecordId, ItemAutoBuildId,
//                    ComponentInventoriedItemId, ComponentQuantity}
//   ItemCustomFieldValue {RecordId, ItemId, FieldIndex (from 0), Value}; InventoryCustomListValue {RecordId, ItemId,
//                    CustomListValueId}
//   ItemImage       {RecordId, ChangeCtr, ItemId, ImageBinary (the picture's bytes in its own format, base64)}
// A save keeps the RecordId of the sold, bought and inventoried rows the item had and writes its other rows anew (the price
// matrix rows with new change counters). An item that a transaction line or an inventory transaction names cannot be
// deleted; a delete removes the rows above.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class ItemService : BusinessObjectService<IItem, ItemObject>, IItemService
    {
        private const int MaxNumberLength = 30;
        private const int MaxNameLength = 30;

        public ItemService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "Item";

        protected override string ObjectName => "item";

        public override IItem GetNewItem() => new ItemObject();

        public IItemCustomFieldValue GetNewItemCustomFieldValue() => new ItemCustomFieldValueObject();

        public void MakeInventoried(IItem item, bool isInventoried) => Own(item).InventoriedItem = isInventoried ? new InventoriedItemObject() : null;

        public void MakePurchased(IItem item, bool isPurchased) => Own(item).PurchasedItem = isPurchased ? new PurchasedItemObject() : null;

        public void MakeSold(IItem item, bool isSold) => Own(item).SoldItem = isSold ? new SoldItemObject() : null;

        public IItemAutoBuild GetNewItemAutoBuild() => new ItemAutoBuildObject();

        public IItemAutoBuildLine GetNewItemAutoBuildLine() => new ItemAutoBuildLineObject();

        public IItemImage GetItemImage(int itemId)
        {
            lock (Store.SyncRoot)
            {
                var bytes = Rows.Where(Store, "ItemImage", "ItemId", itemId).FirstOrDefault()?.GetBytes("ImageBinary");
                if (bytes == null)
                    return null;
                using (var stream = new MemoryStream(bytes))
                    return new ItemImageObject(itemId) { ItemImage = new Bitmap(Image.FromStream(stream)) };
            }
        }

        public IItemImage GetNewItemImage(int itemId) => new ItemImageObject(itemId);

        public void SetItemImage(IItemImage itemImage)
        {
            if (itemImage?.ItemImage == null)
                throw new ArgumentException("The item image has no picture.", nameof(itemImage));
            lock (Store.SyncRoot)
            {
                if (FindRow(itemImage.ItemId) == null)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no item {itemImage.ItemId}.");
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    var format = itemImage.ItemImage.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : itemImage.ItemImage.RawFormat;
                    itemImage.ItemImage.Save(stream, format);
                    bytes = stream.ToArray();
                }
                var row = Rows.Where(Store, "ItemImage", "ItemId", itemImage.ItemId).FirstOrDefault();
                if (row == null)
                {
                    row = Rows.New(Store, "ItemImage");
                    row.Set("ItemId", itemImage.ItemId);
                }
                else
                {
                    row.Set("ChangeCtr", ChangeCounters.Next());
                }
                row.Set("ImageBinary", bytes);
                Store.Save();
            }
        }

        public void RemoveItemImage(IItemImage itemImage)
        {
            if (itemImage == null)
                throw new ArgumentNullException(nameof(itemImage));
            lock (Store.SyncRoot)
            {
                Rows.DeleteWhere(Store, "ItemImage", "ItemId", itemImage.ItemId);
                Store.Save();
            }
        }

        /// <summary>A new item's RecordId is free among the items and the transactables, whose rows share it.</summary>
        protected override JObject NewRow(ItemObject item)
        {
            var row = new JObject { ["RecordId"] = Math.Max(Store.NextId(EntityName), Store.NextId("Transactable")) };
            row.Set("ChangeCtr", ChangeCounters.Next());
            return Store.Insert(EntityName, row);
        }

        protected override ItemObject Load(JObject row)
        {
            var item = Identify(new ItemObject(), row);
            item.ItemNumber = row.GetString("ItemNumber");
            item.ItemName = row.GetString("ItemName");
            item.ItemDescription = row.GetString("ItemDescription");
            item.IsInactive = row.GetBool("IsInactive");
            item.UseItemDescriptionOnSalesPurchases = row.GetBool("UseItemDescriptionOnSalesPurchases");
            item.AssetAccountId = row.GetInt("AssetAccountId");
            item.IncomeAccountId = row.GetInt("IncomeAccountId");
            item.CostOfSalesAccountId = row.GetInt("CostOfSalesAccountId");
            item.ExpenseAccountId = row.GetInt("ExpenseAccountId");

            var sold = Part("SoldItem", item.Id);
            if (sold != null)
            {
                item.SoldItem = new SoldItemObject
                {
                    Id = sold.GetInt("RecordId") ?? 0,
                    BaseSellingPrice = sold.GetDecimal("BaseSellingPrice"),
                    IsInclusive = sold.GetBool("IsInclusive"),
                    SellingUnitOfMeasure = sold.GetString("SellingUnitOfMeasure"),
                    NumberItemsPerSellingUnit = Double(row, "NumberItemsPerSellingUnit"),
                    SellTaxCodeId = sold.GetInt("SellTaxCodeId"),
                    CalcSalesTaxOn = (CalculateSalesTaxOn)(sold.GetInt("CalcSalesTaxOn") ?? 0),
                    TaxBasisPriceLevelId = sold.GetInt("TaxBasisPriceLevelId")
                };
                foreach (var price in Rows.Where(Store, "SoldItemPriceMatrix", "SoldItemId", item.SoldItem.Id))
                    item.SoldItem.PriceMatrix.Add(new SoldItemPriceMatrixLine
                    {
                        SoldItemId = item.SoldItem.Id,
                        PriceLevelId = price.GetInt("PriceLevelId") ?? 0,
                        Quantity = price.GetDouble("Quantity"),
                        PriceForQuantity = price.GetDecimal("PriceForQuantity"),
                        ChangeCtr = price.GetBytes("ChangeCtr")
                    });
            }

            var bought = Part("PurchasedItem", item.Id);
            if (bought != null)
                item.PurchasedItem = new PurchasedItemObject
                {
                    BuyTaxCodeId = bought.GetInt("BuyTaxCodeId"),
                    StandardCost = bought.GetDecimal("StandardCost"),
                    StandardCostTaxInclusive = bought.GetBool("StandardCostTaxInclusive"),
                    BuyingUnitOfMeasure = bought.GetString("BuyingUnitOfMeasure"),
                    NumberItemsPerBuyingUnit = Double(bought, "NumberItemsPerBuyingUnit"),
                    RestockingAlertLevel = Double(bought, "RestockingAlertLevel"),
                    DefaultReorderQuantity = bought.GetDouble("DefaultReorderQuantity"),
                    SupplierId = bought.GetInt("SupplierId"),
                    SupplierItemNumber = bought.GetString("SupplierItemNumber"),
                    LastPurchasedPrice = bought.GetDecimal("LastPurchasedPrice")
                };

            var inventoried = Part("InventoriedItem", item.Id);
            if (inventoried != null)
            {
                item.InventoriedItem = new InventoriedItemObject();
                var autoBuild = Rows.Where(Store, "ItemAutoBuild", "InventoriedItemId", inventoried.GetInt("RecordId").Value).FirstOrDefault();
                if (autoBuild != null)
                {
                    var bom = new ItemAutoBuildObject { QuantityBuilt = autoBuild.GetDouble("QuantityBuilt") };
                    foreach (var line in Rows.Where(Store, "ItemAutoBuildLine", "ItemAutoBuildId", autoBuild.GetInt("RecordId").Value))
                        bom.ItemAutoBuildLine.Add(new ItemAutoBuildLineObject { ComponentInventoriedItemId = line.GetInt("ComponentInventoriedItemId") ?? 0, ComponentQuantity = line.GetDouble("ComponentQuantity") });
                    item.InventoriedItem.ItemAutoBuild = bom;
                }
            }

            foreach (var value in Rows.Where(Store, "InventoryCustomListValue", "ItemId", item.Id))
                item.CustomListValues.Add(value.GetInt("CustomListValueId") ?? 0);
            foreach (var value in Rows.Where(Store, "ItemCustomFieldValue", "ItemId", item.Id))
                item.CustomFieldValues.Add(new ItemCustomFieldValueObject { Index = value.GetInt("FieldIndex") ?? 0, Value = value.GetString("Value") });
            return item;
        }

        protected override void Validate(ItemObject item, JObject existingRow, ValidationErrors errors)
        {
            errors.Required(item.ItemNumber, nameof(IItem.ItemNumber));
            errors.MaxLength(item.ItemNumber, MaxNumberLength, nameof(IItem.ItemNumber));
            errors.MaxLength(item.ItemName, MaxNameLength, nameof(IItem.ItemName));
            if (!string.IsNullOrWhiteSpace(item.ItemNumber)
                && ObjectRows.Any(r => r.GetInt("RecordId") != item.Id && string.Equals(r.GetString("ItemNumber"), item.ItemNumber.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IItem.ItemNumber), $"Another item has the number {item.ItemNumber}.");

            Account(item.IncomeAccountId, item.SoldItem != null, nameof(IItem.IncomeAccountId), "A sold item needs an income account.", errors);
            Account(item.AssetAccountId, item.InventoriedItem != null, nameof(IItem.AssetAccountId), "An inventoried item needs an asset account.", errors);
            Account(item.CostOfSalesAccountId, item.SoldItem != null && item.InventoriedItem != null, nameof(IItem.CostOfSalesAccountId), "A sold inventoried item needs a cost of sales account.", errors);
            Account(item.ExpenseAccountId, item.PurchasedItem != null && item.InventoriedItem == null, nameof(IItem.ExpenseAccountId), "A bought item that is not inventoried needs an expense account.", errors);

            Reference("TaxCode", item.SoldItem?.SellTaxCodeId, "SellTaxCodeId", errors);
            Reference("TaxCode", item.PurchasedItem?.BuyTaxCodeId, "BuyTaxCodeId", errors);
            Reference("Card", item.PurchasedItem?.SupplierId, "SupplierId", errors);
            foreach (var valueId in item.CustomListValues)
                Reference("CustomListValue", valueId, nameof(IItem.CustomListValues), errors);
            foreach (var line in item.InventoriedItem?.ItemAutoBuild?.ItemAutoBuildLine ?? Enumerable.Empty<IItemAutoBuildLine>())
                Reference("InventoriedItem", line.ComponentInventoriedItemId, "ComponentInventoriedItemId", errors);

            if (existingRow != null && item.InventoriedItem == null && IsReferenced("InventoryTransaction", item.Id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IItem.IsInventoried), "An item with inventory transactions must stay inventoried.");
        }

        protected override void Write(ItemObject item, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            row.Set("ItemNumber", item.ItemNumber.Trim());
            row.Set("ItemName", item.ItemName);
            row.Set("ItemDescription", item.ItemDescription);
            row.Set("IsInactive", item.IsInactive);
            row.Set("UseItemDescriptionOnSalesPurchases", item.UseItemDescriptionOnSalesPurchases);
            row.Set("AssetAccountId", item.AssetAccountId);
            row.Set("IncomeAccountId", item.IncomeAccountId);
            row.Set("CostOfSalesAccountId", item.CostOfSalesAccountId);
            row.Set("ExpenseAccountId", item.ExpenseAccountId);
            row.Set("NumberItemsPerSellingUnit", item.SoldItem?.NumberItemsPerSellingUnit);

            var transactable = Rows.ById(Store, "Transactable", id) ?? Store.Insert("Transactable", new JObject { ["RecordId"] = id });
            transactable.Set("Uid", row.GetGuid("Uid"));
            transactable.Set("IsActive", !item.IsInactive);
            transactable.Set("IsInventoried", item.InventoriedItem != null);
            transactable.Set("TaxableSale", item.SoldItem != null);
            transactable.Set("TaxableSaleId", item.SoldItem?.SellTaxCodeId);
            transactable.Set("TaxablePurchase", item.PurchasedItem != null);
            transactable.Set("TaxablePurchaseId", item.PurchasedItem?.BuyTaxCodeId);
            transactable.Set("BuyingDefaultExpenseAccountId", item.ExpenseAccountId);

            WriteSold(item.SoldItem, id);
            WriteBought(item.PurchasedItem, id);
            WriteInventoried(item.InventoriedItem, id);

            Rows.DeleteWhere(Store, "InventoryCustomListValue", "ItemId", id);
            foreach (var valueId in item.CustomListValues.Distinct())
                Rows.New(Store, "InventoryCustomListValue", false).Set2("ItemId", id).Set("CustomListValueId", valueId);
            Rows.DeleteWhere(Store, "ItemCustomFieldValue", "ItemId", id);
            foreach (var value in item.CustomFieldValues)
                Rows.New(Store, "ItemCustomFieldValue", false).Set2("ItemId", id).Set2("FieldIndex", value.Index).Set("Value", value.Value);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            var id = row.GetInt("RecordId").Value;
            if (Rows.IsReferenced(Store, "BusinessEventLine", "ItemId", id) || IsReferenced("InventoryTransaction", id))
                errors.Add(ValidationCodes.RecordInUse, nameof(IItem.ItemNumber), "The item is used by transactions.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            WriteSold(null, id);
            WriteBought(null, id);
            WriteInventoried(null, id);
            foreach (var entity in new[] { "InventoryCustomListValue", "ItemCustomFieldValue", "ItemImage" })
                Rows.DeleteWhere(Store, entity, "ItemId", id);
            var transactable = Rows.ById(Store, "Transactable", id);
            if (transactable != null)
                Store.Delete("Transactable", transactable);
        }

        private void WriteSold(SoldItemObject sold, int itemId)
        {
            var soldRow = Part("SoldItem", itemId);
            if (soldRow != null)
                Rows.DeleteWhere(Store, "SoldItemPriceMatrix", "SoldItemId", soldRow.GetInt("RecordId").Value);
            if (sold == null)
            {
                if (soldRow != null)
                    Store.Delete("SoldItem", soldRow);
                return;
            }
            soldRow = soldRow ?? Rows.New(Store, "SoldItem", false).Set2("ItemId", itemId);
            sold.Id = soldRow.GetInt("RecordId").Value;
            soldRow.Set("BaseSellingPrice", sold.BaseSellingPrice);
            soldRow.Set("IsInclusive", sold.IsInclusive);
            soldRow.Set("SellingUnitOfMeasure", sold.SellingUnitOfMeasure);
            soldRow.Set("SellTaxCodeId", sold.SellTaxCodeId);
            soldRow.Set("CalcSalesTaxOn", sold.CalcSalesTaxOn);
            soldRow.Set("TaxBasisPriceLevelId", sold.TaxBasisPriceLevelId);
            foreach (var price in sold.PriceMatrix)
            {
                var priceRow = Rows.New(Store, "SoldItemPriceMatrix").Set2("SoldItemId", sold.Id).Set2("PriceLevelId", price.PriceLevelId).Set2("Quantity", price.Quantity);
                priceRow.Set("PriceForQuantity", price.PriceForQuantity);
                price.SoldItemId = sold.Id;
                price.ChangeCtr = priceRow.GetBytes("ChangeCtr");
            }
        }

        private void WriteBought(PurchasedItemObject bought, int itemId)
        {
            var boughtRow = Part("PurchasedItem", itemId);
            if (bought == null)
            {
                if (boughtRow != null)
                    Store.Delete("PurchasedItem", boughtRow);
                return;
            }
            boughtRow = boughtRow ?? Rows.New(Store, "PurchasedItem", false).Set2("ItemId", itemId).Set2("LastPurchasedPrice", 0m);
            boughtRow.Set("StandardCost", bought.StandardCost);
            boughtRow.Set("StandardCostTaxInclusive", bought.StandardCostTaxInclusive);
            boughtRow.Set("BuyingUnitOfMeasure", bought.BuyingUnitOfMeasure);
            boughtRow.Set("NumberItemsPerBuyingUnit", bought.NumberItemsPerBuyingUnit);
            boughtRow.Set("BuyTaxCodeId", bought.BuyTaxCodeId);
            boughtRow.Set("RestockingAlertLevel", bought.RestockingAlertLevel);
            boughtRow.Set("SupplierId", bought.SupplierId);
            boughtRow.Set("SupplierItemNumber", bought.SupplierItemNumber);
            boughtRow.Set("DefaultReorderQuantity", bought.DefaultReorderQuantity);
        }

        private void WriteInventoried(InventoriedItemObject inventoried, int itemId)
        {
            var inventoriedRow = Part("InventoriedItem", itemId);
            if (inventoriedRow != null)
            {
                foreach (var autoBuild in Rows.Where(Store, "ItemAutoBuild", "InventoriedItemId", inventoriedRow.GetInt("RecordId").Value).ToList())
                {
                    Rows.DeleteWhere(Store, "ItemAutoBuildLine", "ItemAutoBuildId", autoBuild.GetInt("RecordId").Value);
                    Store.Delete("ItemAutoBuild", autoBuild);
                }
            }
            if (inventoried == null)
            {
                if (inventoriedRow != null)
                    Store.Delete("InventoriedItem", inventoriedRow);
                return;
            }
            if (inventoriedRow == null)
            {
                var defaultLocationId = Store.Rows("Location").Any() ? new LocationService(CompanyFile).GetDefaultLocationId() : (int?)null;
                inventoriedRow = Rows.New(Store, "InventoriedItem", false).Set2("ItemId", itemId).Set2("DefaultSellLocationId", defaultLocationId).Set2("DefaultReceiveLocationId", defaultLocationId);
            }
            if (inventoried.ItemAutoBuild == null)
                return;
            var autoBuildRow = Rows.New(Store, "ItemAutoBuild", false).Set2("InventoriedItemId", inventoriedRow.GetInt("RecordId"));
            autoBuildRow.Set("QuantityBuilt", inventoried.ItemAutoBuild.QuantityBuilt);
            foreach (var line in inventoried.ItemAutoBuild.ItemAutoBuildLine)
                Rows.New(Store, "ItemAutoBuildLine", false).Set2("ItemAutoBuildId", autoBuildRow.GetInt("RecordId"))
                    .Set2("ComponentInventoriedItemId", line.ComponentInventoriedItemId).Set("ComponentQuantity", line.ComponentQuantity);
        }

        private JObject Part(string entity, int itemId) => itemId == 0 ? null : Rows.Where(Store, entity, "ItemId", itemId).FirstOrDefault();

        private bool IsReferenced(string entity, int itemId) => Rows.IsReferenced(Store, entity, "ItemId", itemId);

        private void Account(int? accountId, bool isNeeded, string propertyName, string neededMessage, ValidationErrors errors)
        {
            if (accountId == null)
            {
                if (isNeeded)
                    errors.Add(ValidationCodes.ValueRequired, propertyName, neededMessage);
                return;
            }
            var account = Rows.ById(Store, "Account", accountId);
            if (account == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no account {accountId}.");
            else if (account.GetBool("IsHeader"))
                errors.Add(ValidationCodes.HeaderAccountNotAllowed, propertyName, "A header account cannot be used.");
        }

        private void Reference(string entity, int? recordId, string propertyName, ValidationErrors errors)
        {
            if (recordId != null && Rows.ById(Store, entity, recordId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no {entity} {recordId}.");
        }

        private static double? Double(JObject row, string field)
            => row[field] == null || row[field].Type == JTokenType.Null ? (double?)null : row.GetDouble(field);

        private static ItemObject Own(IItem item) => item as ItemObject ?? throw new ArgumentException("The item was not made by this service.", nameof(item));
    }

    internal sealed class ItemContainerService : IItemContainerService
    {
        private readonly ItemService _items;

        public ItemContainerService(CompanyFile companyFile)
        {
            _items = new ItemService(companyFile);
        }

        public ICompositeObject<IItemContainer> GetCompositeObjectById(object parameters, int id)
            => new Composite(new Container { Item = _items.GetItemById(id) });

        public ICompositeObject<IItemContainer> GetCompositeObjectNewContainer(object parameters)
            => new Composite(new Container { Item = _items.GetNewItem() });

        public void ProcessContainer(IItemContainer container)
        {
            if (container?.Item == null)
                throw new ArgumentException("The container has no item.", nameof(container));
            if (container.Item.Id == 0)
                container.Item = _items.InsertItem(container.Item);
            else
                _items.UpdateItem(container.Item);
            if (container.ItemImage != null)
                _items.SetItemImage(container.ItemImage);
        }

        private sealed class Container : IItemContainer
        {
            public IItem Item { get; set; }

            public IItemImage ItemImage { get; set; }

            public bool IsPurchasedStateChanged { get; set; }

            public bool IsSoldStateChanged { get; set; }
        }

        private sealed class Composite : ICompositeObject<IItemContainer>
        {
            public Composite(IItemContainer container)
            {
                ObjectContainer = container;
            }

            public IItemContainer ObjectContainer { get; }
        }
    }

    internal static class RowSetExtensions
    {
        /// <summary>Sets the field and returns the row, to set several in a row.</summary>
        public static JObject Set2(this JObject row, string field, object value)
        {
            row.Set(field, value);
            return row;
        }
    }
}
