/*
 * Saves inventory items from the API contract into the company file's item container. Insert and
 * update both obtain a composite item container, new or loaded by primary key, and hand it to the
 * shared ProcessItemContainer. That method validates the request, maps it onto the stored item,
 * flags changes in bought and sold state, then has the container service process the container.
 * The Item-returning overloads then re-read the saved item through the supplied surrogate-key
 * lookup. A supplier id resolved during validation is kept in a field and read later during
 * mapping, so validation must run before the buying details are mapped.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using Core.Base;
    using Core.Domain;
    using Core.Interfaces;
    using Core.Utilities.Extensions;
    using Core.Domain.Validation;
    using Common;
    using Huxley.ApplicationServices.Container.API;
    using Huxley.API.Entities;
    using Huxley.API.Services.Core;
    using Huxley.API.Services.Entities;
    using Huxley.BusinessLayer.Entities;
    using Huxley.Services.API.Entities;
    using ValidationCodes = Huxley.API.Core.Validation.ValidationCodes;
    using CalculateSalesTaxOn = VALNEVIK.AccountRight.API.Version2.Contracts.CalculateSalesTaxOn;

    using Validation;
    using Helpers;

    public class ItemRepositoryCommandHelper : CommandHelperBase4<IItem, Item, IItemService, ICommandContext>
    {
        /// <summary>
        /// Set by Validate only when the request carries a restocking supplier link, and read by
        /// HandleBoughtSoldInventoriedExtendedSchema as the purchased item's SupplierId; mapping
        /// therefore depends on Validate having run first on the same instance.
        /// </summary>
        private int? _getRestockingSupplierId;

        public ItemRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        protected override Item UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Item apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, Item> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var itemContainerService = apiCompanyFile.CreateService<IItemContainerService>();
            // Loads the existing item together with its related records; a missing container,
            // object container or item is reported as a not-found error rather than as a null
            // reference.
            var compositeContainer = ProfileOperation(() => itemContainerService.GetCompositeObjectById(null, primaryKey), "");
            if (compositeContainer is null || compositeContainer.ObjectContainer is null || compositeContainer.ObjectContainer.Item is null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }
            // The image is set to null on the loaded container before the shared processing runs,
            // so ProcessContainer receives the container without image data.
            compositeContainer.ObjectContainer.ItemImage = null;
            return ProcessItemContainer(companyFile, apiCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, args, compositeContainer);
        }

        protected override Item InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Item apiEntity, OperationContext context, Func<IApiCompanyFile, string, Item> getEntityFromSurrogateKeyFunc,
            Func<IItemService, IItem> newItemFactory = null, params object[] args)
        {
            var itemContainerService = apiCompanyFile.CreateService<IItemContainerService>();
            // A new, empty composite container is the insert starting point; from here insert and
            // update take the same mapping and saving path.
            var compositeContainer = itemContainerService.GetCompositeObjectNewContainer(null);
            return ProcessItemContainer(companyFile, apiCompanyFile, apiEntity, getEntityFromSurrogateKeyFunc, args, compositeContainer);
        }
        
        private Item ProcessItemContainer(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, Item apiEntity, Func<IApiCompanyFile, string, Item> getEntityFromSurrogateKeyFunc, object[] args, ICompositeObject<IItemContainer> compositeContainer)
        {
            var uid = ProcessItemContainer(apiCompanyFile, apiEntity, args, compositeContainer);
            // After saving, the UID taken from the saved aggregate is turned into a string and
            // used to fetch the saved item again, so the caller gets the item as stored and not
            // the request object.
            return ProfileOperation(() => getEntityFromSurrogateKeyFunc(companyFile, uid.ToString()), "ProcessItemContainer=>getEntityFromSurrogateKeyFunc");
        }
        
        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile, Item apiEntity, OperationContext context, int primaryKey, params object[] args)
        {
            var itemContainerService = apiCompanyFile.CreateService<IItemContainerService>();
            // Same lookup and not-found rule as the Item-returning update, but this overload
            // returns only the UID of the saved item.
            var compositeContainer = ProfileOperation(() => itemContainerService.GetCompositeObjectById(null, primaryKey), "");
            if (compositeContainer is null || compositeContainer.ObjectContainer is null || compositeContainer.ObjectContainer.Item is null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFound);
            }
            compositeContainer.ObjectContainer.ItemImage = null;
            return ProcessItemContainer(apiCompanyFile, apiEntity, args, compositeContainer);
        }

        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, Item apiEntity, OperationContext context, Func<IItemService, IItem> newItemFactory = null, params object[] args)
        {
            var itemContainerService = apiCompanyFile.CreateService<IItemContainerService>();
            var compositeContainer = itemContainerService.GetCompositeObjectNewContainer(null);
            return ProcessItemContainer(apiCompanyFile, apiEntity, args, compositeContainer);
        }

        private Guid ProcessItemContainer(ApiCompanyFile apiCompanyFile, Item apiEntity, object[] args, ICompositeObject<IItemContainer> compositeContainer)
        {
            var itemContainerService = apiCompanyFile.CreateService<IItemContainerService>();
            var item = compositeContainer.ObjectContainer.Item;
            // Bought and sold state are captured before mapping because mapping calls
            // MakePurchased and MakeSold, which can add or remove PurchasedItem and SoldItem.
            var wasBought = item.PurchasedItem != null;
            var wasSold = item.SoldItem != null;

            var huxleyAggregate = ProfileOperation(() => MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, compositeContainer.ObjectContainer.Item, args), "ProcessItemContainer=>MapApiEntityToHuxleyAggregate");
            compositeContainer.ObjectContainer.Item = huxleyAggregate;
            // Each flag is true only when the requested state differs from the state captured
            // before mapping; for example, an item that was not bought and is now requested with
            // IsBought true sets IsPurchasedStateChanged.
            compositeContainer.ObjectContainer.IsPurchasedStateChanged = wasBought != apiEntity.IsBought;
            compositeContainer.ObjectContainer.IsSoldStateChanged = wasSold != apiEntity.IsSold;
            ProfileOperation(()=> itemContainerService.ProcessContainer(compositeContainer.ObjectContainer), "ProcessItemContainer=>ProcessContainer");
            // The UID is read from the mapped aggregate after processing, so an insert returns the
            // UID set on the new item.
            return GetUidFromAggregate(compositeContainer.ObjectContainer.Item).Value;
        }

        /// <summary>
        /// Syncs one of the three inventory custom lists on the item: it first removes every value
        /// id of this list from the item, then attaches the value whose text matches, creating that
        /// list value if none matches.
        /// </summary>
        private static void MapCustomList(ApiCompanyFile accountRightCompanyFile, IItem item, int index, string listText)
        {
            var listType = CustomListType.InventoryItemCustomList;
            var customListService = accountRightCompanyFile.CreateService<ICustomListService>();
            var customListValueService = accountRightCompanyFile.CreateService<ICustomListValueService>();
            var list = customListService.GetCustomListByTypeIndex(listType, index);

            // remove value relationship first
            var values = customListValueService.GetValuesByList(list.Id).ToList();
            // Only ids belonging to this list are removed, so values from the other two custom
            // lists stay attached; the intersection is copied to a list before removal so the
            // collection is not changed while it is being enumerated.
            foreach (var removeId in item.CustomListValues.Intersect(values.Select(v => v.Id)).ToList())
            {
                item.CustomListValues.Remove(removeId);
            }

            // find correct list item (create if missing)
            if (!string.IsNullOrWhiteSpace(listText))
            {
                // Matching is exact and case-sensitive string equality; if two values share the
                // same text, the first one returned by the service is used.
                var value = values.FirstOrDefault(a => a.Value == listText);
                if (value == null)
                {
                    var newlist = customListValueService.GetNewCustomListValue(list.Id);
                    newlist.Value = listText;
                    value = customListValueService.InsertItem(newlist);
                }

                item.CustomListValues.Add(value.Id);
            }
        }


        /// <summary>
        /// Returns validation errors without throwing: a missing restocking supplier card, and, in
        /// ARL files only, a tax-inclusive standard cost that differs from what is allowed.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(ApiCompanyFile apiCompanyFile, Item apiEntity, IItem huxleyAggregate, bool isArl)
        {
            var validationResults = Enumerable.Empty<ValidationResult>();
            if (apiEntity.IsBought)
            {
                var supplierLink = apiEntity.BuyingDetails
                    ?.RestockingInformation
                    ?.Supplier;
                if (supplierLink != null)
                {
                    // Resolves the supplier card id from the UID and display id, and stores it in
                    // the field for later use as the purchased item's supplier.
                    _getRestockingSupplierId = CommandContext.SurrogateKeyHelper.GetCardId(apiCompanyFile, supplierLink.UID, supplierLink.DisplayID, CardType.Supplier);
                    // The existence check calls back into the id just stored, so the supplier is
                    // resolved once and not looked up a second time.
                    validationResults = validationResults.Concat(ContactValidator.ValidateNonNullCardExists(supplierLink, guid => _getRestockingSupplierId, JSonPath.PathFor<Item, Guid>(i => i.BuyingDetails.RestockingInformation.Supplier.UID)));
                }
            }

            if (!isArl)
            {
                return validationResults;
            }

            // A null StandardCostTaxInclusive means the request does not set the flag, so there is
            // nothing to check.
            if (apiEntity.BuyingDetails?.StandardCostTaxInclusive == null)
            {
                return validationResults;
            }

            // For an item not yet bought, the request may only give the default value; for
            // example, in an Australian ARL file the default is true, so true passes here and
            // false goes on to the next check.
            if (huxleyAggregate.PurchasedItem == null && apiEntity.BuyingDetails?.StandardCostTaxInclusive == GetDefaultStandardCostTaxInclusive(apiCompanyFile, isArl))
            {
                return validationResults;
            }

            // For an item already bought, the request may only repeat the stored value; any other
            // value falls through and produces the NotAllowedToModifyInclusiveCost error.
            if (apiEntity.BuyingDetails?.StandardCostTaxInclusive == huxleyAggregate.PurchasedItem?.StandardCostTaxInclusive)
            {
                return validationResults;
            }

            return validationResults.Concat
            (
                new []
                {
                    new ValidationResult(ValidationErrorCodes.NotAllowedToModifyInclusiveCost, "BuyingDetails.StandardCostTaxInclusive", Severity.Error),
                }
            );
        }

        /// <summary>
        /// True unless the company uses alpha account identifiers and also excludes ARL forms; for
        /// example, UseAlphaAccountIdentifier true with ExcludeARLForms false still gives true.
        /// </summary>
        private bool IsArl(ApiCompanyFile apiCompanyFile)
        {
            var companyPreferences = (ISAPICompanyPreferences)apiCompanyFile.CreateService<ICompanyPreferencesService>().GetPreferences();
            var companySettings = (ISAPICompanySettings)apiCompanyFile.CreateService<ICompanySettingsService>().GetSettings();

            return !companyPreferences.UseAlphaAccountIdentifier || !companySettings.ExcludeARLForms;
        }

        /// <summary>
        /// Non-ARL files always default to true; ARL files default to true only when the compliance
        /// region is Australia, and to false otherwise.
        /// </summary>
        private bool GetDefaultStandardCostTaxInclusive(ApiCompanyFile apiCompanyFile, bool isArl)
        {
            if (!isArl)
            {
                return true;
            }

            return CompanyFileHelper.GetComplianceRegion(apiCompanyFile) == ComplianceRegion.Australia;
        }

        public override IItem MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Item apiEntity, IItem huxleyAggregate, params object[] args)
        {
            // ARL status is read once and passed to both validation and the bought/sold mapping,
            // so both use the same setting.
            var isArl = IsArl(apiCompanyFile);
            var results = Validate(apiCompanyFile, apiEntity, huxleyAggregate, isArl).ToList();

            // All validation errors are collected and thrown together before any field on the
            // aggregate is changed.
            if (results.Any())
            {
                throw new ValidationException(results);
            }

            // The row version is copied into ChangeCtr, which carries the request's version into
            // processing.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            ((ISAPIItem)huxleyAggregate).UID = apiEntity.UID;
            huxleyAggregate.IsInactive = !apiEntity.IsActive;
            // The item number is trimmed of surrounding whitespace before it is stored; a null
            // name or description is stored as an empty string.
            huxleyAggregate.ItemNumber = apiEntity.Number.Trim();
            huxleyAggregate.ItemName = apiEntity.Name ?? string.Empty;
            huxleyAggregate.ItemDescription = apiEntity.Description ?? string.Empty;
            huxleyAggregate.UseItemDescriptionOnSalesPurchases = apiEntity.UseDescription;
            MapCustomList(apiCompanyFile, huxleyAggregate, 0, apiEntity.CustomList1.Maybe(a => a.Value));
            MapCustomList(apiCompanyFile, huxleyAggregate, 1, apiEntity.CustomList2.Maybe(a => a.Value));
            MapCustomList(apiCompanyFile, huxleyAggregate, 2, apiEntity.CustomList3.Maybe(a => a.Value));

            var itemService = apiCompanyFile.CreateService<IItemService>();
            // Custom field values are rebuilt from scratch, so a custom field omitted from the
            // request (null) removes any stored value for that index.
            huxleyAggregate.CustomFieldValues.Clear();
            if (apiEntity.CustomField1 != null)
            {
                var customFieldValue1 = itemService.GetNewItemCustomFieldValue();
                customFieldValue1.Index = 0;
                customFieldValue1.Value = apiEntity.CustomField1.Value;
                huxleyAggregate.CustomFieldValues.Add(customFieldValue1);
            }

            if (apiEntity.CustomField2 != null)
            {
                var customFieldValue2 = itemService.GetNewItemCustomFieldValue();
                customFieldValue2.Index = 1;
                customFieldValue2.Value = apiEntity.CustomField2.Value;
                huxleyAggregate.CustomFieldValues.Add(customFieldValue2);
            }

            if (apiEntity.CustomField3 != null)
            {
                var customFieldValue3 = itemService.GetNewItemCustomFieldValue();
                customFieldValue3.Index = 2;
                customFieldValue3.Value = apiEntity.CustomField3.Value;
                huxleyAggregate.CustomFieldValues.Add(customFieldValue3);
            }

            // Bought, sold and inventoried details and the linked accounts are mapped last, after
            // the common fields.
            HandleBoughtSoldInventoriedExtendedSchema(apiCompanyFile, apiEntity, huxleyAggregate, itemService, isArl);
            return huxleyAggregate;
        }

        /// <summary>
        /// Maps item-specific validation codes to API error codes, with a JSON path to the relevant
        /// flag for the three missing-flag cases; codes not listed fall back to the base
        /// translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result, Item entity)
        {
            switch (result.Code)
            {
                case ValidationCodes.ExternallyIdentifyingBoughtItemHasNoIsBought:
                    return new ValidationResult(ValidationErrorCodes.MissingBoughtDetails, JSonPath.PathFor<Item, bool>(i => i.IsBought), Severity.Error);
                case ValidationCodes.ExternallyIdentifyingItemHasNoIsSoldItem:
                    return new ValidationResult(ValidationErrorCodes.MissingSoldDetails, JSonPath.PathFor<Item, bool>(i => i.IsSold), Severity.Error);
                case ValidationCodes.ExternallyIdentifyingInventoriedItemHasNoIsInventoried:
                    return new ValidationResult(ValidationErrorCodes.MissingInventoriedDetails, JSonPath.PathFor<Item, bool>(i => i.IsInventoried), Severity.Error);

                case ValidationCodes.ExternallyIdentifyingItemDoesNotHaveUsableBuyingInformation:
                    return new ValidationResult(ValidationErrorCodes.MissingBuyingDetails, string.Empty, Severity.Error);
                case ValidationCodes.ExternallyIdentifyingItemDoesNotHaveUsableRestockingInformation:
                    return new ValidationResult(ValidationErrorCodes.MissingRestockingDetails, string.Empty, Severity.Error);

                case ValidationCodes.ExternallyIdentifyingBuyingItemHasBadCost:
                    return new ValidationResult(ValidationErrorCodes.MissingBuyingDetails, string.Empty, Severity.Error);

                case ValidationCodes.ExternallyIdentifyingBuyingItemHasBadSellingPrice:
                    return new ValidationResult(ValidationErrorCodes.MissingSellingDetails, string.Empty, Severity.Error);
                case ValidationCodes.ExternallyIdentifyingInventoriedBuyingItemHasBadCost:
                    return new ValidationResult(ValidationErrorCodes.MissingInventoriedDetails, string.Empty, Severity.Error);
            }

            return base.TranslateHuxleyValidation(result, entity);
        }

        /// <summary>
        /// Applies inventoried, bought and sold state, their detail records and the four linked
        /// accounts, but only when the request's bought/sold/inventoried extension is externally
        /// understood; otherwise these parts of the stored item are left unchanged.
        /// </summary>
        private void HandleBoughtSoldInventoriedExtendedSchema(ApiCompanyFile apiCompanyFile, Item apiEntity, IItem huxleyAggregate, IItemService itemService, bool isArl)
        {
            if (!apiEntity.BoughtSoldInventoried.ExtensionIsExternallyUnderstood)
            {
                return;
            }
            var wasInventoried = huxleyAggregate.InventoriedItem != null;
            var wasBought = huxleyAggregate.PurchasedItem != null;
            var wasSold = huxleyAggregate.SoldItem != null;

            // Bill-of-materials rules are checked before any state change: a supplied bill must
            // have an Items collection, and only inventoried items may carry a bill.
            ValidationBillOfMaterialsHasItems(apiEntity);
            ValidationBillOfMaterialsInventoriedItemFinalProduct(apiEntity);

            // Computed before MakeInventoried runs so that it reflects the stored state: true only
            // for an existing item that was not inventoried and is now requested as inventoried.
            var isChangingFromNoninventoriedToInventoried = !huxleyAggregate.IsNew && !huxleyAggregate.IsInventoried && apiEntity.IsInventoried;
            
            if (apiEntity.IsInventoried != wasInventoried)
            {
                itemService.MakeInventoried(huxleyAggregate, apiEntity.IsInventoried);
            }

            if (huxleyAggregate.InventoriedItem != null)
            {
                // The auto-build is rebuilt for new items, when the request supplies a bill of
                // materials, or when an existing item becomes inventoried; otherwise the stored
                // auto-build is kept.
                if (huxleyAggregate.IsNew || apiEntity.BillOfMaterials != null || isChangingFromNoninventoriedToInventoried)
                {
                    if(apiEntity.BillOfMaterials?.Items == null || !apiEntity.BillOfMaterials.Items.Any())
                    {
                        huxleyAggregate.InventoriedItem.ItemAutoBuild = itemService.GetNewItemAutoBuild();
                        // With no components, a fresh auto-build is created and its built quantity
                        // defaults to 1 when no bill of materials is sent.
                        huxleyAggregate.InventoriedItem.ItemAutoBuild.QuantityBuilt = apiEntity.BillOfMaterials?.Quantity ?? 1;
                    }
                    else
                    {
                        huxleyAggregate.InventoriedItem.ItemAutoBuild = itemService.GetNewItemAutoBuild();
                        huxleyAggregate.InventoriedItem.ItemAutoBuild.QuantityBuilt = apiEntity.BillOfMaterials.Quantity;

                        // All component UIDs are resolved in one batch into a map of item lookups,
                        // which each line then reads from.
                        var items = CommandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile, apiEntity.BillOfMaterials.Items.Select(i => i.Item.UID).ToArray());
                        foreach (var component in apiEntity.BillOfMaterials.Items)
                        {
                            // Throws if a component is unknown or has no inventoried record, so
                            // every line refers to an inventoried item id.
                            IItemLookup componentPrimaryKey = ValidationBillOfMaterialsInventoriedComponentItem(items, component);
                            var item = itemService.GetNewItemAutoBuildLine();
                            item.ComponentQuantity = component.Quantity;
                            item.ComponentInventoriedItemId = componentPrimaryKey.InventoriedItemRecordId.Value;
                            huxleyAggregate.InventoriedItem.ItemAutoBuild.ItemAutoBuildLine.Add(item);
                        }
                    }
                }
            }

            if (apiEntity.IsBought != wasBought)
            {
                // When purchasing is switched on, the tax-inclusive cost flag starts at the file's
                // default; a value given in the request replaces it a few lines below.
                itemService.MakePurchased(huxleyAggregate, apiEntity.IsBought);
                if (huxleyAggregate.PurchasedItem != null)
                {
                    huxleyAggregate.PurchasedItem.StandardCostTaxInclusive = GetDefaultStandardCostTaxInclusive(apiCompanyFile, isArl);
                }
            }
            if (huxleyAggregate.PurchasedItem != null)
            {
                var buyingDetails = apiEntity.BuyingDetails;
                huxleyAggregate.PurchasedItem.BuyTaxCodeId = CommandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, buyingDetails.TaxCode.UID);
                huxleyAggregate.PurchasedItem.StandardCost = buyingDetails.StandardCost;
                // Restocking alert level and items per buying unit come from the request only for
                // inventoried items; otherwise the stored values are kept.
                huxleyAggregate.PurchasedItem.RestockingAlertLevel = apiEntity.IsInventoried ? buyingDetails.RestockingInformation.MinimumLevelForRestockingAlert : huxleyAggregate.PurchasedItem.RestockingAlertLevel;
                huxleyAggregate.PurchasedItem.BuyingUnitOfMeasure = buyingDetails.BuyingUnitOfMeasure;
                huxleyAggregate.PurchasedItem.DefaultReorderQuantity = buyingDetails.RestockingInformation.DefaultOrderQuantity;
                huxleyAggregate.PurchasedItem.NumberItemsPerBuyingUnit = apiEntity.IsInventoried ? buyingDetails.ItemsPerBuyingUnit : huxleyAggregate.PurchasedItem.NumberItemsPerBuyingUnit;
                // Uses the supplier id resolved during Validate.
                huxleyAggregate.PurchasedItem.SupplierId = _getRestockingSupplierId;
                huxleyAggregate.PurchasedItem.SupplierItemNumber = buyingDetails.RestockingInformation.SupplierItemNumber;
                if (buyingDetails.StandardCostTaxInclusive.HasValue)
                {
                    huxleyAggregate.PurchasedItem.StandardCostTaxInclusive = buyingDetails.StandardCostTaxInclusive.Value;
                }
            }

            if (apiEntity.IsSold != wasSold)
            {
                itemService.MakeSold(huxleyAggregate, apiEntity.IsSold);
            }
            if (huxleyAggregate.SoldItem != null)
            {
                var sellingDetails = apiEntity.SellingDetails;
                huxleyAggregate.SoldItem.BaseSellingPrice = sellingDetails.BaseSellingPrice;
                // Calculate-sales-tax-on and the tax basis price level are set only in Australian
                // files; a missing value is treated as CurrencyValue, which gives no price level
                // id.
                if (CompanyFileHelper.GetComplianceRegion(apiCompanyFile) == ComplianceRegion.Australia)
                {
                    huxleyAggregate.SoldItem.CalcSalesTaxOn = ExtractCalculateSalesTaxOn(sellingDetails.CalculateSalesTaxOn ?? CalculateSalesTaxOn.CurrencyValue);
                    huxleyAggregate.SoldItem.TaxBasisPriceLevelId = ExtractTaxBasisPriceLevelId(sellingDetails.CalculateSalesTaxOn ?? CalculateSalesTaxOn.CurrencyValue);
                }
                huxleyAggregate.SoldItem.IsInclusive = sellingDetails.IsTaxInclusive;
                huxleyAggregate.SoldItem.NumberItemsPerSellingUnit = apiEntity.IsInventoried ? sellingDetails.ItemsPerSellingUnit : huxleyAggregate.SoldItem.NumberItemsPerSellingUnit;
                huxleyAggregate.SoldItem.SellingUnitOfMeasure = sellingDetails.SellingUnitOfMeasure;
                huxleyAggregate.SoldItem.SellTaxCodeId = CommandContext.SurrogateKeyHelper.GetTaxCodeId(apiCompanyFile, sellingDetails.TaxCode.UID);
                if (huxleyAggregate.IsNew)
                {
                    // New sold items get six price matrix lines, one for each price level id from
                    // 1 to 6, each with zero price and zero quantity.
                    for (int i = 1; i <= 6; i++)
                    {
                        huxleyAggregate.SoldItem.PriceMatrix.Add(new SoldItemPriceMatrixLine { PriceForQuantity = 0m, Quantity = 0d, PriceLevelId = i, SoldItemId = huxleyAggregate.SoldItem.Id });
                    }
                }
            }

            // All four account links are cleared first so that only the accounts valid for the
            // requested combination remain; for example, bought and sold but not inventoried keeps
            // only expense and income.
            huxleyAggregate.ExpenseAccountId = null;
            huxleyAggregate.IncomeAccountId = null;
            huxleyAggregate.CostOfSalesAccountId = null;
            huxleyAggregate.AssetAccountId = null;

            if (apiEntity.IsBought && !apiEntity.IsInventoried)
            {
                huxleyAggregate.ExpenseAccountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.ExpenseAccount.UID); 
            }

            if (apiEntity.IsSold)
            {
                huxleyAggregate.IncomeAccountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.IncomeAccount.UID); 
            }

            // Cost of sales is linked only for items that are both sold and inventoried, and the
            // asset account for any inventoried item.
            if (apiEntity.IsSold && apiEntity.IsInventoried)
            {
                huxleyAggregate.CostOfSalesAccountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.CostOfSalesAccount.UID); 
            }

            if (apiEntity.IsInventoried)
            {
                huxleyAggregate.AssetAccountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, apiEntity.AssetAccount.UID); 
            }
        }

        /// <summary>
        /// A bill of materials sent with a null Items collection is rejected; an empty collection
        /// passes and produces an auto-build with no lines.
        /// </summary>
        private void ValidationBillOfMaterialsHasItems(Item apiEntity)
        {
            if (apiEntity.BillOfMaterials != null && apiEntity.BillOfMaterials.Items == null)
            {
                throw new ValidationException(new[] { new ValidationResult(Error.CreateError(3016, "ValidationError", "Bill Of Materials is missing Items information", nameof(Item.BillOfMaterials), Severity.Error, 3016.ToString(), "400")) });
            }
        }

        /// <summary>
        /// Returns the lookup for a component line and throws a validation error when the UID was
        /// not resolved or the item has no inventoried record.
        /// </summary>
        private static IItemLookup ValidationBillOfMaterialsInventoriedComponentItem(IDictionary<Guid, IItemLookup> items, BillOfMaterialsItem line)
        {
            if (!items.TryGetValue(line.Item.UID, out var componentPrimaryKey) || componentPrimaryKey?.InventoriedItemRecordId == null)
            {
                throw new ValidationException(new[] { new ValidationResult(Error.CreateError(105, "ValidationError", "Bill of material does not allow non-inventoried items", nameof(Item.BillOfMaterials), Severity.Error, 105.ToString(), "400")) });
            }

            return componentPrimaryKey;
        }

        /// <summary>
        /// Rejects a bill of materials on an item that is not requested as inventoried.
        /// </summary>
        private static void ValidationBillOfMaterialsInventoriedItemFinalProduct(Item apiEntity)
        {
            if (!apiEntity.IsInventoried && apiEntity.BillOfMaterials != null)
            {
                throw new ValidationException(new[] { new ValidationResult(Error.CreateError(3015, "ValidationError", "Non-inventoried item does not allow to provide a bill of materials", nameof(Item.BillOfMaterials), Severity.Error, 3015.ToString(), "400")) });
            }
        }

        /// <summary>
        /// For the six price level options, the enum's numeric value is returned as the price level
        /// id; any other option returns null.
        /// </summary>
        private static int? ExtractTaxBasisPriceLevelId(CalculateSalesTaxOn calculateSalesTaxOn)
        {
            switch (calculateSalesTaxOn)
            {
                case CalculateSalesTaxOn.PriceLevelA:
                case CalculateSalesTaxOn.PriceLevelB:
                case CalculateSalesTaxOn.PriceLevelC:
                case CalculateSalesTaxOn.PriceLevelD:
                case CalculateSalesTaxOn.PriceLevelE:
                case CalculateSalesTaxOn.PriceLevelF:
                    return (int)calculateSalesTaxOn;
                default:
                    return null;
            }
        }

        /// <summary>
        /// CurrencyValue and PercentageOfTotal map to the same-named values; every other option,
        /// including each price level, maps to UsePriceLevel.
        /// </summary>
        private static Huxley.API.Entities.CalculateSalesTaxOn ExtractCalculateSalesTaxOn(CalculateSalesTaxOn calculateSalesTaxOn)
        {
            switch (calculateSalesTaxOn)
            {
                case CalculateSalesTaxOn.CurrencyValue:
                    return Huxley.API.Entities.CalculateSalesTaxOn.CurrencyValue;
                case CalculateSalesTaxOn.PercentageOfTotal:
                    return Huxley.API.Entities.CalculateSalesTaxOn.PercentageOfTotal;
                default:
                    return Huxley.API.Entities.CalculateSalesTaxOn.UsePriceLevel;
            }
        }

        /// <summary>
        /// Reads the UID through the ISAPIItem cast, the same interface used to assign it during
        /// mapping.
        /// </summary>
        protected override Guid? GetUidFromAggregate(IItem huxleyAggregate)
        {
            return ((ISAPIItem)huxleyAggregate).UID;
        }
    }
}
