/*
 * Turns an API inventory build into the Huxley build event in stages that must keep their order.
 * Link errors are thrown first, because the asset-account query reads every line's Item.UID. One
 * query then fetches the asset accounts of the inventoried items, and each line is checked against
 * that map and for a unit cost or amount. Lines are calculated, their amounts checked, and finally
 * the header and lines are mapped. The same asset-account map is passed on to MapLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InventoryBuildRepositoryCommandHelper
    {
        /// <summary>
        /// Checks the build and the links of its lines, that each line's item is inventoried and gives a unit cost or an
        /// amount, works out the other, checks the lines' amounts, then maps the build onto the Huxley one (each line on
        /// its item's asset account).
        /// </summary>
        public override IBuildItemEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, InventoryBuild apiEntity,
            IBuildItemEvent huxleyAggregate, params object[] args)
        {
            // _itemData is instance state that is replaced per call, before validation.
            _itemData = new ItemDependentData(CommandContext, apiCompanyFile, apiEntity);
            // Null Lines become an empty list, so the later queries and mapping see no lines.
            var lines = apiEntity.Lines ?? new List<InventoryBuildLine>();

            // This must throw before the next statement: a line without an item would make
            // l.Item.UID fail.
            ThrowIfAny(Validate(apiCompanyFile, apiEntity, huxleyAggregate.Lines)
                .Concat(lines.SelectMany((line, index) => ValidateLineLinks(apiCompanyFile, line, index))));

            // Distinct removes repeats, so three lines of the same item send one UID to the query.
            var assetAccounts = GetInventoriedItemAssetAccounts(apiCompanyFile, lines.Select(l => l.Item.UID).Distinct().ToArray());
            // Each check returns one result or null per line; the nulls are dropped. Both checks
            // run on all lines before anything is thrown.
            ThrowIfAny(lines.Select(line => ValidateLineInventoriedItem(line, assetAccounts))
                .Concat(lines.Select(ValidateLineUnitCostAndAmount))
                .Where(result => result != null));

            foreach (var line in lines)
            {
                // This is reached only when every line has an inventoried item and a unit cost or
                // amount.
                CalculateLine(line);
            }

            // Only amounts are checked here. Unlike the adjustment, a line's account comes from
            // its item's asset account.
            ThrowIfAny(lines.SelectMany((line, index) => InventoryBuildLineValidator.ValidateAmount(line, $"Lines[{index}].Amount")));

            // RowVersion goes back as the change-counter bytes that the query side reads as a
            // long.
            huxleyAggregate.ChangeCtr = apiEntity.RowVersion.ToBytes();
            huxleyAggregate.Description = apiEntity.InventoryJournalNumber;
            huxleyAggregate.DateOccurred = apiEntity.Date;
            huxleyAggregate.Memo = apiEntity.Memo;
            // A null category gives a null CategoryId; otherwise its UID is resolved for this
            // company file.
            huxleyAggregate.CategoryId = apiEntity.Category == null ? null : CommandContext.SurrogateKeyHelper.GetCategoryId(apiCompanyFile, apiEntity.Category.UID);
            MapLines(apiCompanyFile, huxleyAggregate.Lines, lines, assetAccounts);
            return huxleyAggregate;
        }

        protected override Guid? GetUidFromAggregate(IBuildItemEvent huxleyAggregate)
        {
            return huxleyAggregate.UID;
        }

        /// <summary>
        /// A line names an item, and the item and job it names are the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLineLinks(ApiCompanyFile apiCompanyFile, InventoryBuildLine line, int index)
        {
            var itemRequired = line.Item == null
                ? new[] { new ValidationResult(ValidationErrorCodes.ItemNotFound, $"Lines[{index}].Item") }
                : Enumerable.Empty<ValidationResult>();
            return itemRequired
                .Concat(ItemValidator.ValidateNonNullItemExists(line.Item, _itemKeysMap, $"Lines[{index}].Item.UID"))
                .Concat(JobValidator.ValidateNonNullJobExists(line.Job, uid => CommandContext.SurrogateKeyHelper.GetJobId(apiCompanyFile, uid), $"Lines[{index}].Job.UID"));
        }

        /// <summary>
        /// This is the projection target of the asset-account query.
        /// </summary>
        private class ItemAssetAccountDto
        {
            public Guid Uid { get; set; }

            /// <summary>
            /// The column can be null; such items are dropped from the map.
            /// </summary>
            public int? AssetAccountId { get; set; }
        }

        /// <summary>
        /// The asset account of each of the items that is inventoried, by the item's UID.
        /// </summary>
        private static IDictionary<Guid, int> GetInventoriedItemAssetAccounts(ApiCompanyFile apiCompanyFile, Guid[] itemUids)
        {
            // The adapter is disposed when the block ends, after the dictionary has been built in
            // memory.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var factory = new QueryFactory();
                // The inner join keeps only items that have an InventoriedItem row, so an item
                // that is not inventoried is absent from the result.
                var query = factory.Create()
                    .From(factory.Item.InnerJoin(factory.InventoriedItem).On(InventoriedItemFields.ItemId == ItemFields.RecordId))
                    .Select(() => new ItemAssetAccountDto
                    {
                        Uid = ItemFields.Uid.ToValue<Guid>(),
                        AssetAccountId = ItemFields.AssetAccountId.ToValue<int?>()
                    })
                    .Where(ItemFields.Uid.In(itemUids));
                // For example, item A inventoried with asset account 12 gives {A: 12}. An item
                // with no asset account, or one that is not inventoried, has no key at all.
                return adapter.FetchQuery(query)
                    .Where(i => i.AssetAccountId.HasValue)
                    .ToDictionary(i => i.Uid, i => i.AssetAccountId.Value);
            }
        }

        private static void ThrowIfAny(IEnumerable<ValidationResult> validationResults)
        {
            // The results are listed once. Nothing is thrown when the list is empty; otherwise
            // every result goes in one exception.
            var results = validationResults.ToList();
            if (results.Any())
            {
                throw new ValidationException(results);
            }
        }
    }
}
