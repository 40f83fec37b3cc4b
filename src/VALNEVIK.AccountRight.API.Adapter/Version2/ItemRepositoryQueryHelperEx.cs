/*
 * Builds API Item contract objects from the company file's item tables, for OData queries. The
 * static constructor registers how each filterable or sortable Item property path maps to a
 * database field and, where needed, the joins that reach that field. CustomFieldOData and
 * CustomListOData add aliased joins for each numbered custom slot. GetEntities fetches one paged
 * set of ItemDto rows, then runs batch queries limited to those rows' record ids (quantities,
 * custom values, location stock, pools and optional bills of materials), keeping some results in
 * instance properties. It returns a lazily projected sequence that reads those properties and
 * local dictionaries through the helper methods below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using CalculateSalesTaxOn = VALNEVIK.AccountRight.API.Version2.Contracts.CalculateSalesTaxOn;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    // ReSharper disable once UnusedMember.Global
    internal partial class ItemRepositoryQueryHelperEx : QueryHelperEx<Item>
    {
        public ItemRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        /// <summary>
        /// Custom field values of the current batch, keyed by item record id. GetEntities fills
        /// this and GetCustomField reads it when the result is enumerated.
        /// </summary>
        private Dictionary<int, List<CustomFieldValueDto>> CustomFieldValues { get; set; }
        /// <summary>
        /// Item-type custom field definitions. GetCustomField takes each value's label from the
        /// definition with the same FieldIndex.
        /// </summary>
        private List<ICustomField> CustomFields { get; set; }
        /// <summary>
        /// Custom list values of the current batch, keyed by item record id. GetCustomListValue
        /// reads it to build the CustomList1–3 identifiers.
        /// </summary>
        private Dictionary<int, List<CustomListValueDto>> CustomListValues { get; set; }
        /// <summary>
        /// Account links keyed by account id. A null account id on a DTO is looked up under key 0.
        /// </summary>
        protected Dictionary<int, AccountLink> AccountLinks { get; set; }
        /// <summary>
        /// Bills of materials keyed by item record id. It is filled only when the $expand value
        /// asks for them.
        /// </summary>
        protected Dictionary<int, BillOfMaterials> BillsOfMaterials { get; set; }
        /// <summary>
        /// Tax code links keyed by tax code id. Selling and buying tax codes both resolve through
        /// this dictionary, with a null id read as 0.
        /// </summary>
        protected Dictionary<int, TaxCodeLinkAndType> TaxCodeLinks { get; set; }

        /// <summary>
        /// Runs once per type and fills the shared PropertyMapCache, so OData $filter and $orderby
        /// paths can be turned into LLBLGen fields. An entry with a join delegate makes the query
        /// builder add that join before it uses the field.
        /// </summary>
        static ItemRepositoryQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.UID)] = new PropertyMapEntry(ItemFields.Uid, false, false);

            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.Name)] = new PropertyMapEntry(ItemFields.ItemName, false, false);
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.Number)] = new PropertyMapEntry(ItemFields.ItemNumber, false, false);

            // The API exposes IsActive, but the table stores IsInactive, so the value converter
            // negates the incoming OData value. For example, a filter on IsActive eq true becomes
            // IsInactive compared with false.
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.IsActive)] = new PropertyMapEntry(ItemFields.IsInactive, x => !Convert.ToBoolean(x));

            // The top-level BaseSellingPrice and SellingDetails.BaseSellingPrice map to the same
            // column through the same left join to SoldItem.
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BaseSellingPrice)] = new PropertyMapEntry(SoldItemFields.BaseSellingPrice, (factory, query) => query.LeftJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.SellingDetails.BaseSellingPrice)] = new PropertyMapEntry(SoldItemFields.BaseSellingPrice, (factory, query) => query.LeftJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.SellingDetails.IsTaxInclusive)] = new PropertyMapEntry(SoldItemFields.IsInclusive, (factory, query) => query.LeftJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.SellingDetails.SellingUnitOfMeasure)] = new PropertyMapEntry(SoldItemFields.SellingUnitOfMeasure, (factory, query) => query.LeftJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId));

            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BuyingDetails.LastPurchasePrice)] = new PropertyMapEntry(PurchasedItemFields.LastPurchasedPrice, (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BuyingDetails.StandardCost)] = new PropertyMapEntry(PurchasedItemFields.StandardCost, (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BuyingDetails.StandardCostTaxInclusive)] = new PropertyMapEntry(PurchasedItemFields.StandardCostTaxInclusive, (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BuyingDetails.BuyingUnitOfMeasure)] = new PropertyMapEntry(PurchasedItemFields.BuyingUnitOfMeasure, (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId));
            // Filtering on the supplier UID needs two left joins: from the item to its
            // PurchasedItem row, then from that row's SupplierId to the Card table.
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.BuyingDetails.RestockingInformation.Supplier.UID)] = new PropertyMapEntry(CardFields.Uid, (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId).LeftJoin(factory.Card).On(PurchasedItemFields.SupplierId == CardFields.RecordId));

            // The boolean flags come from whether the left-joined row exists. The CASE expression
            // turns a missing row into 'False' and a present row into 'True', so comparisons run
            // against those strings.
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.IsSold)] = new PropertyMapEntry(SoldItemFields.RecordId.SetExpression(new DbFunctionCall("CASE WHEN {0} IS NULL THEN 'False' ELSE 'True' END", SoldItemFields.RecordId)), (factory, query) => query.LeftJoin(factory.SoldItem).On(SoldItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.IsBought)] = new PropertyMapEntry(PurchasedItemFields.RecordId.SetExpression(new DbFunctionCall("CASE WHEN {0} IS NULL THEN 'False' ELSE 'True' END", PurchasedItemFields.RecordId)), (factory, query) => query.LeftJoin(factory.PurchasedItem).On(PurchasedItemFields.ItemId == ItemFields.RecordId));
            PropertyMapCache[GetFullODataPropertyPathName<Item>(i => i.IsInventoried)] = new PropertyMapEntry(InventoriedItemFields.RecordId.SetExpression(new DbFunctionCall("CASE WHEN {0} IS NULL THEN 'False' ELSE 'True' END", InventoriedItemFields.RecordId)), (factory, query) => query.LeftJoin(factory.InventoriedItem).On(InventoriedItemFields.ItemId == ItemFields.RecordId));

            // The OData slots are numbered 1 to 3. The helpers convert each to the zero-based
            // index stored in the database.
            CustomListOData(i => i.CustomList1.Value, 1);
            CustomListOData(i => i.CustomList2.Value, 2);
            CustomListOData(i => i.CustomList3.Value, 3);
            CustomFieldOData(i => i.CustomField1.Value, 1);
            CustomFieldOData(i => i.CustomField2.Value, 2);
            CustomFieldOData(i => i.CustomField3.Value, 3);
        }

        /// <summary>
        /// Registers one custom field slot. The alias includes the slot number (for example
        /// "ICFV2"), so a query that uses several slots joins ItemCustomFieldValue once per slot
        /// without clashing names.
        /// </summary>
        private static void CustomFieldOData<TProp>(System.Linq.Expressions.Expression<Func<Item, TProp>> memberExpression, int index)
        {
            var aliasItemCustomFieldValue = $"ICFV{index}";

            // The join condition fixes FieldIndex to index - 1, so CustomField2 matches stored
            // index 1. Because the join is an inner join, a query on this property keeps only
            // items that have a value in that slot.
            PropertyMapCache[GetFullODataPropertyPathName(memberExpression)] = new PropertyMapEntry(
                ItemCustomFieldValueFields.Value.SetObjectAlias(aliasItemCustomFieldValue),
                (factory, query) => query
                    .InnerJoin(factory.ItemCustomFieldValue.As(aliasItemCustomFieldValue)).On(
                        new PredicateExpression(
                                ItemFields.RecordId == ItemCustomFieldValueFields.ItemId.SetObjectAlias(
                                    aliasItemCustomFieldValue))
                            .AddWithAnd(
                                ItemCustomFieldValueFields.FieldIndex.SetObjectAlias(
                                    aliasItemCustomFieldValue) == index - 1)
                )
            );
        }

        /// <summary>
        /// Registers one custom list slot with three inner joins: the item to its inventory custom
        /// list value link, that link to the list value, and the value to the list whose ListIndex
        /// is index - 1. The per-slot aliases (CLV, CL and ICLV with the slot number) let several
        /// slots appear in one query.
        /// </summary>
        private static void CustomListOData<TProp>(System.Linq.Expressions.Expression<Func<Item, TProp>> memberExpression, int index)
        {
            var aliasCustomListValue = $"CLV{index}";
            var aliasCustomList = $"CL{index}";
            var aliasInventoryCustomListValue = $"ICLV{index}";

            PropertyMapCache[GetFullODataPropertyPathName(memberExpression)] = new PropertyMapEntry(
                CustomListValueFields.Value.SetObjectAlias(aliasCustomListValue),
                (factory, query) => query
                    .InnerJoin(factory.InventoryCustomListValue.As(aliasInventoryCustomListValue)).On(
                        ItemFields.RecordId ==
                        InventoryCustomListValueFields.ItemId.SetObjectAlias(aliasInventoryCustomListValue))
                    .InnerJoin(factory.CustomListValue.As(aliasCustomListValue)).On(
                        CustomListValueFields.RecordId.SetObjectAlias(aliasCustomListValue) ==
                        InventoryCustomListValueFields.CustomListValueId.SetObjectAlias(aliasInventoryCustomListValue)
                    )
                    .InnerJoin(factory.CustomList.As(aliasCustomList)).On(
                        new PredicateExpression(
                                CustomListValueFields.CustomListRecordId.SetObjectAlias(aliasCustomListValue) ==
                                CustomListFields.RecordId.SetObjectAlias(aliasCustomList)
                            ).AddWithAnd(
                                CustomListFields.ListIndex.SetObjectAlias(aliasCustomList) == (index - 1)))
            );
        }

        /// <summary>
        /// Used to fetch a single item by its public UID.
        /// </summary>
        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return ItemFields.Uid == id;
        }

        /// <summary>
        /// Fetches the ItemDto rows and the related data, then projects each row into an Item. The
        /// projection is deferred, so it runs when the caller enumerates the result. It reads the
        /// instance properties as they stand at that moment, so another call that refills them
        /// before enumeration changes what this result sees.
        /// </summary>
        protected override IEnumerable<Item> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            // The whole raw $expand string is compared, so only the exact value "BillOfMaterials"
            // enables the extra query. With no Options the comparison is simply false.
            var toExpandBillOfMaterials = Options?.RawValues.Expand == "BillOfMaterials";

            ItemDto[] itemDtos;
            Dictionary<int, decimal> itemsOnOrder;
            Dictionary<int, decimal> committedItems;
            Dictionary<int, double> quantityOnHand;
            Dictionary<int, List<ItemLocationDetails>> locationStockInformations;
            Dictionary<int, List<InventoryPoolItemDto>> poolItems;
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                itemDtos = adapter.FetchQuery(ApplyODataPaging<ItemDto>(ItemsQuery(filterPredicate))).ToArray();


                // Returning here also avoids calling Min and Max on an empty array, which would
                // throw.
                if (!itemDtos.Any()) return Enumerable.Empty<Item>();

                // By default the follow-up queries take every record id between the smallest and
                // largest fetched id. That range can include items outside this set. Those items
                // only add unused dictionary entries, because the projection looks entries up by
                // each DTO's RecordId.
                IPredicate locationPredicate = new FieldBetweenPredicate(ItemFields.RecordId, null, itemDtos.Min(x => x.RecordId), itemDtos.Max(x => x.RecordId));

                if (Options != null && Options.PagingAppliedDirectly)
                {
                    // The count uses ODataPredicate, not the paged query, so the inline count
                    // reflects all matching items before paging.
                    var totalCount = (int)adapter.GetScalar(ItemFields.RecordId, null, AggregateFunction.Count, ODataPredicate);
                    CalculateInlineCountBeforePaging(totalCount);

                    var retrievedRecordIdList = itemDtos.Select(item => item.RecordId).ToArray();

                    // When the filtered total is at most 2000, the range is replaced by an
                    // explicit list of the fetched ids, so the follow-up queries return only these
                    // items.
                    if (totalCount <= 2000)
                    {
                        locationPredicate = new FieldCompareRangePredicate(ItemFields.RecordId, null, false,
                            retrievedRecordIdList);
                    }
                }

                itemsOnOrder =
                    adapter.FetchQuery(GetItemsOnOrderQuery(locationPredicate)).ToDictionary(i => i.Key, i => i.Value);

                committedItems =
                    adapter.FetchQuery(GetCommittedItemsQuery(locationPredicate))
                        .ToDictionary(i => i.Key, i => i.Value);

                // Grouping by ItemId gives each item all its custom field rows. GetCustomField
                // then picks a slot from that list.
                CustomFieldValues = adapter.FetchQuery(GetCustomFieldValuesQuery(locationPredicate))
                    .GroupBy(i => i.ItemId).ToDictionary(i => i.Key, i => i.ToList());
                CustomListValues = adapter.FetchQuery(GetCustomListValuesQuery(locationPredicate)).GroupBy(i => i.ItemId)
                    .ToDictionary(i => i.Key, i => i.ToList());

                // ToDictionary throws if the query returns two rows with the same key, so each of
                // these queries must return one row per item.
                quantityOnHand = adapter.FetchQuery(GetQuantityOnHand(locationPredicate)).ToDictionary(i => i.Key, i => i.Value);

                locationStockInformations =
                    ConvertLocationStockInformationToDictionary(
                        adapter.FetchQuery(GetStockInformationAtLocations(locationPredicate)));

                poolItems =
                    adapter.FetchQuery(GetCurrentRemainingPoolItemsOnHand(locationPredicate))
                        .GroupBy(i => i.ItemId).ToDictionary(i => i.Key, i => i.ToList());

                if (toExpandBillOfMaterials)
                {
                    // Rows arrive as (item id, BOM line) pairs. They are grouped by item id, and
                    // each group is collapsed into one BillOfMaterials by BomLinesDtoToEntity.
                    BillsOfMaterials = adapter.FetchQuery(GetBillsOfMaterials(locationPredicate))
                        .GroupBy(
                            l => l.Key,
                            g => g.Value,
                                (key, bomItemDtos) => new
                                {
                                    key,
                                    billsOfMaterials = BomLinesDtoToEntity(bomItemDtos)
                                })
                        .ToDictionary(arg => arg.key, arg => arg.billsOfMaterials);
                }

                // Both link tables are loaded while the adapter is still open. The projection
                // reads them later.
                AccountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                TaxCodeLinks = AdapterLinkHelpers.GetTaxCodeLinks(adapter);
            }

            var service = apiCompanyFile.CreateService<ICustomFieldService>();

            // This lookup runs after the adapter is disposed and goes through the company file's
            // custom field service.
            CustomFields = service.GetCustomFieldByType(CustomFieldType.Item).ToList();

            return itemDtos.Select(dto =>
            {
                // A null account id becomes key 0 for the AccountLinks lookup.
                var item = new Item
                {
                    UID = dto.UID,
                    RowVersion = dto.ChangeCtr.ToLong(),
                    Number = dto.ItemNumber,
                    Name = dto.ItemName,
                    Description = dto.ItemDescription,
                    IsActive = !dto.IsInactive,
                    UseDescription = dto.UseItemDescriptionOnSalesPurchases,
                    HasPhoto = dto.ImageId.HasValue,
                    ExpenseAccount = AccountLinks[dto.ExpenseAccountId.GetValueOrDefault()],
                    CostOfSalesAccount = AccountLinks[dto.CostOfSalesAccountId.GetValueOrDefault()],
                    IncomeAccount = AccountLinks[dto.IncomeAccountId.GetValueOrDefault()],
                    AssetAccount = AccountLinks[dto.AssetAccountId.GetValueOrDefault()],
                    IsBought = dto.PurchasedItemId != null,
                    IsSold = dto.SoldItemId != null,
                    IsInventoried = dto.InventoriedItemId != null,
                    LastModified = dto.LastModified,
                    BoughtSoldInventoried = { ExtensionIsInternallySupported = true }
                };

                // The item's BillOfMaterials is left unset when none was fetched for this record
                // id.
                if (toExpandBillOfMaterials)
                {
                    BillOfMaterials billOfMaterials;

                    if (BillsOfMaterials.TryGetValue(dto.RecordId, out billOfMaterials))
                    {
                        item.BillOfMaterials = billOfMaterials;
                    }
                }

                // Stock figures, value, average cost and locations are set only for inventoried
                // items.
                if (dto.InventoriedItemId != null)
                {
                    double itemQuantityOnHand;

                    // TryGetValue leaves the out value at its default when the key is missing, so
                    // an item with no quantity row gets 0. An item with no pool rows gets a null
                    // pool list.
                    quantityOnHand.TryGetValue(dto.RecordId, out itemQuantityOnHand);

                    List<InventoryPoolItemDto> poolOnHandForItem;

                    poolItems.TryGetValue(dto.RecordId, out poolOnHandForItem);

                    item.QuantityOnHand = itemQuantityOnHand;
                    item.CurrentValue = GetCurrentValueForItemsOnHand(dto, poolOnHandForItem);
                    // This must follow the two lines above, because the average is derived from
                    // the QuantityOnHand and CurrentValue just stored on the item.
                    item.AverageCost = GetAverageCostValueForItemsOnHand(item, dto.NumberItemsPerSellingUnit);
                    // An item with no location rows gets null rather than an empty array.
                    item.LocationDetails = locationStockInformations.ContainsKey(dto.RecordId) ? locationStockInformations[dto.RecordId].ToArray() : null;
                    // A default location without a UID is reported as null. Otherwise a
                    // LocationLink is built from the DTO's joined location fields.
                    item.DefaultReceiveLocation = !dto.DefaultReceiveLocation.UID.HasValue
                        ? null
                        : new LocationLink
                        {
                            UID = dto.DefaultReceiveLocation.UID.Value,
                            Identifier = dto.DefaultReceiveLocation.Identifier,
                            Name = dto.DefaultReceiveLocation.Name
                        };
                    item.DefaultSellLocation = !dto.DefaultSellLocation.UID.HasValue
                        ? null
                        : new LocationLink
                        {
                            UID = dto.DefaultSellLocation.UID.Value,
                            Identifier = dto.DefaultSellLocation.Identifier,
                            Name = dto.DefaultSellLocation.Name
                        };
                }

                if (dto.SoldItemId != null)
                {
                    item.BaseSellingPrice = dto.BaseSellingPrice.GetValueOrDefault();
                    item.SellingDetails = new ItemSellingDetails
                    {
                        BaseSellingPrice = dto.BaseSellingPrice.GetValueOrDefault(),
                        CalculateSalesTaxOn = GetCalculateSalesTaxOn((Huxley.API.Entities.CalculateSalesTaxOn)dto.CalculateSalesTaxOn.GetValueOrDefault(),
                            dto.PriceLevelIndex.GetValueOrDefault()),
                        IsTaxInclusive = dto.IsTaxInclusive.GetValueOrDefault(),
                        ItemsPerSellingUnit = dto.InventoriedItemId == null ? (double?) null : dto.NumberItemsPerSellingUnit,
                        PriceMatrixURI = null,
                        SellingUnitOfMeasure = dto.SellingUnitOfMeasure,
                        TaxCode = TaxCodeLinks[dto.SellingTaxCodeId.GetValueOrDefault()]
                            .TaxCodeLink,
                        ComplianceRegion = CompanyFileHelper.GetComplianceRegion(apiCompanyFile)
                    };
                }

                if (dto.PurchasedItemId != null)
                {
                    item.BuyingDetails = new ItemBuyingDetails
                    {
                        BuyingUnitOfMeasure = dto.BuyingUnitOfMeasure,
                        ItemsPerBuyingUnit = dto.InventoriedItemId == null ? (double?) null : dto.ItemsPerBuyingUnit,
                        LastPurchasePrice = dto.LastPurchasePrice.GetValueOrDefault(),
                        RestockingInformation = new RestockingInformation
                        {
                            DefaultOrderQuantity = dto.DefaultOrderQuantity.GetValueOrDefault(),
                            MinimumLevelForRestockingAlert = dto.InventoriedItemId == null ? (double?) null : dto.MinimumLevelForRestockingAlert.GetValueOrDefault(),
                            Supplier = dto.Supplier.ConvertToCardLink<SupplierLink>(),
                            SupplierItemNumber = dto.SupplierItemNumber
                        },
                        StandardCost = dto.StandardCost.GetValueOrDefault(),
                        StandardCostTaxInclusive = dto.StandardCostTaxInclusive,
                        TaxCode = TaxCodeLinks[dto.BuyingTaxCodeId.GetValueOrDefault()].TaxCodeLink
                    };
                }

                // Items with no open orders or commitments get zero instead of a missing value.
                item.QuantityOnOrder = itemsOnOrder.ContainsKey(dto.RecordId) ? itemsOnOrder[dto.RecordId] : decimal.Zero;
                item.QuantityCommitted = committedItems.ContainsKey(dto.RecordId) ? committedItems[dto.RecordId] : decimal.Zero;
                // Available stock is on hand plus on order minus committed. For example, 10 on
                // hand, 5 on order and 3 committed gives 12.
                item.QuantityAvailable = ((decimal) item.QuantityOnHand) + item.QuantityOnOrder - item.QuantityCommitted;
                // Slots are zero-based here, matching the stored FieldIndex and ListIndex, while
                // the contract numbers them 1 to 3.
                item.CustomField1 = GetCustomField(dto.RecordId, 0);
                item.CustomField2 = GetCustomField(dto.RecordId, 1);
                item.CustomField3 = GetCustomField(dto.RecordId, 2);
                item.CustomList1 = GetCustomListValue(dto.RecordId, 0);
                item.CustomList2 = GetCustomListValue(dto.RecordId, 1);
                item.CustomList3 = GetCustomListValue(dto.RecordId, 2);

                return item;
            });
        }

        /// <summary>
        /// One row of a bill of materials query. The built quantity repeats on every line of the
        /// same item, and each line carries one component and its quantity.
        /// </summary>
        private class BomLineDto
        {
            public double BuiltItemQuantity { get; set; }
            public double? ComponentItemQuantity { get; set; }
            public ItemLinkDto ComponentItemLink { get; set; }
        }

        /// <summary>
        /// Builds a BillOfMaterials from all lines of one item. The built quantity comes from the
        /// first line. Lines with a null component quantity are dropped, so a group whose lines all
        /// lack a component gives an empty Items array. Null or empty input throws
        /// ApplicationException.
        /// </summary>
        private BillOfMaterials BomLinesDtoToEntity(IEnumerable<BomLineDto> bomDtoLines)
        {
            // The array cast avoids a second enumeration when the input is already an array.
            var bomArray = bomDtoLines as BomLineDto[] ?? bomDtoLines?.ToArray();
            if (bomArray == null || !bomArray.Any())
            {
                throw new ApplicationException("$bomDtoLines cannot be null or empty");
            }

            var firstBomDtoLine = bomArray.First();

            return new BillOfMaterials
            {
                Quantity = firstBomDtoLine.BuiltItemQuantity,
                Items = bomArray
                    .Where(l => l.ComponentItemQuantity != null)
                    .Select(l => new BillOfMaterialsItem
                    {
                        Quantity = (double)l.ComponentItemQuantity,
                        Item = l.ComponentItemLink.ConvertToItemLink()
                    }).ToArray()
            };
        }

        /// <summary>
        /// Price and Cost map to the contract values of the same name. For any other stored value,
        /// the price level index is cast straight to the contract enum, so its numeric value
        /// decides the result.
        /// </summary>
        private CalculateSalesTaxOn GetCalculateSalesTaxOn(Huxley.API.Entities.CalculateSalesTaxOn calculateSalesTaxOn, int priceLevelId)
        {
            switch (calculateSalesTaxOn)
            {
                case Huxley.API.Entities.CalculateSalesTaxOn.Price:
                    return CalculateSalesTaxOn.Price;
                case Huxley.API.Entities.CalculateSalesTaxOn.Cost:
                    return CalculateSalesTaxOn.Cost;
                default:
                    return (CalculateSalesTaxOn) priceLevelId;
            }
        }

        /// <summary>
        /// Returns the item's value in the given zero-based slot, labelled with the matching
        /// definition's name, or null if the item has no value there. SingleOrDefault throws if an
        /// item has two values in one slot. Single throws if CustomFields holds no definition, or
        /// more than one, for that index.
        /// </summary>
        private Identifier GetCustomField(int itemId, int fieldIndex)
        {
            var customFieldValue = CustomFieldValues.ContainsKey(itemId)
                ? CustomFieldValues[itemId].SingleOrDefault(x => x.FieldIndex == fieldIndex)
                : null;

            if (customFieldValue != null)
            {
                return new Identifier
                {
                    Label = CustomFields
                        .Single(c => c.FieldIndex == customFieldValue.FieldIndex).Name,
                    Value = customFieldValue.Value
                };
            }

            return null;
        }

        /// <summary>
        /// Works like GetCustomField, but the label comes from the list value row itself, so no
        /// definition lookup is needed. Two values with the same ListIndex for one item make
        /// SingleOrDefault throw.
        /// </summary>
        private Identifier GetCustomListValue(int itemId, int listIndex)
        {
            var customFieldValue = CustomListValues.ContainsKey(itemId)
                ? CustomListValues[itemId].SingleOrDefault(x => x.ListIndex == listIndex)
                : null;

            if (customFieldValue != null)
            {
                return new Identifier
                {
                    Label = customFieldValue.Name, Value = customFieldValue.Value
                };
            }

            return null;
        }

        /// <summary>
        /// Starts from the stored current value for purchases (0 when null) and adds quantity times
        /// actual cost for each pool. Pools that are null, of Service type, or missing a quantity
        /// or cost are skipped. For example, 100 plus a pool of 2 at 5.5 gives 111.
        /// </summary>
        private static decimal GetCurrentValueForItemsOnHand(ItemDto item, List<InventoryPoolItemDto> poolOnHandForItem)
        {
            var itemCurrentValue = item.CurrentValueOnHandForPurchases.GetValueOrDefault();

            if (poolOnHandForItem != null && poolOnHandForItem.Count > 0)
            {
                foreach (InventoryPoolItemDto pool in poolOnHandForItem)
                {
                    if (pool == null || pool.Type == InventoryPoolItemTypeDto.Service)
                        continue;

                    if (pool.Quantity == null)
                        continue;

                    if (pool.ActualCost == null)
                        continue;

                    itemCurrentValue += (decimal) (pool.Quantity * pool.ActualCost.GetValueOrDefault());
                }
            }
            return itemCurrentValue;
        }

        /// <summary>
        /// Divides current value by quantity on hand, giving 0 when nothing is on hand, then scales
        /// the result to a selling unit when items per selling unit is positive. For example, a
        /// value of 120 over 40 units gives 3, and 12 items per selling unit makes it 36.
        /// </summary>
        private static decimal GetAverageCostValueForItemsOnHand(Item item, double? itemsPerSellingUnit)
        {
            decimal averageCostVal = default(decimal);
            var itemsPerSellingUnitValue = itemsPerSellingUnit != null ? (decimal) itemsPerSellingUnit : decimal.Zero;
            if (item.QuantityOnHand > 0)
            {
                averageCostVal = item.CurrentValue/(decimal) item.QuantityOnHand;
            }
            if (itemsPerSellingUnitValue > decimal.Zero)
            {
                averageCostVal = averageCostVal*itemsPerSellingUnitValue;
            }
            return averageCostVal;
        }

        /// <summary>
        /// Groups (item id, location details) pairs into a list per item id, keeping the order in
        /// which rows arrive.
        /// </summary>
        private Dictionary<int, List<ItemLocationDetails>> ConvertLocationStockInformationToDictionary(
            IEnumerable<Tuple<int, ItemLocationDetails>> locationStockInfo)
        {
            var itemIdToLocationDetailsMapping =
                new Dictionary<int, List<ItemLocationDetails>>();

            foreach (var information in locationStockInfo)
            {
                var locationDetails = information.Item2;
                if (itemIdToLocationDetailsMapping.ContainsKey(information.Item1))
                {
                    itemIdToLocationDetailsMapping[information.Item1].Add(locationDetails);
                }
                else
                {
                    itemIdToLocationDetailsMapping.Add(information.Item1,
                        new List<ItemLocationDetails> { locationDetails });
                }
            }

            return itemIdToLocationDetailsMapping;
        }
    }
}
