/*
 * Converts an API inventory build into Huxley build-item-event lines, checks the request before
 * conversion, and turns Huxley validation codes into API validation results. Validate assigns
 * _itemKeysMap, which MapLines, BuildNewLine and ValidateLineLocation read, so it must run before
 * them; _itemData must also be assigned before BuildNewLine or ValidateLineLocation reads it.
 * Item, location, category and job lookups are wrapped in Lazy, so the surrogate-key helper is
 * only queried when a value is first read, and then only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;
using Severity = VALNEVIK.AccountRight.API.Core.Base.Severity;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InventoryBuildRepositoryCommandHelper :
        CommandHelperBase<IBuildItemEvent, InventoryBuild, IBuildItemEventService, ICommandContext>
    {
        /// <summary>
        /// Maps item UID to lookup for the distinct item UIDs on the request lines; Validate
        /// replaces it on each call.
        /// </summary>
        private Lazy<IDictionary<Guid, IItemLookup>> _itemKeysMap;

        /// <summary>
        /// Holds lazily loaded location data that BuildNewLine and ValidateLineLocation share.
        /// </summary>
        private ItemDependentData _itemData;

        public InventoryBuildRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Turns four Huxley codes into API codes, with the JSON path of the field at fault where
        /// there is one; every other code goes to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(IValidationResult result, InventoryBuild entity)
        {
            switch (result.Code)
            {
                case ValidationCodes.ADJ_IS_IMPORT_NEGATIVE_INV_QTY:
                    return new ValidationResult(
                         ValidationErrorCodes.InvalidAmount,
                         JSonPath.PathFor((InventoryAdjustmentLine sm) => sm.Quantity),
                         Severity.Error);
                // No single field is at fault here, so the path is empty.
                case ValidationCodes.SVC_NONINVITEM_NOMORESERVADJ:
                    return new ValidationResult(
                     ValidationErrorCodes.InvalidType,
                     string.Empty,
                     Severity.Error);
                case ValidationCodes.ADJ_IS_IMPORT_DUPLICATE:
                    return new ValidationResult(
                        ValidationErrorCodes.AdjustmentDuplicated,
                        string.Empty,
                        Severity.Error);
                // Unlike the other mapped codes, an invalid date is reported as a warning rather
                // than an error.
                case ValidationCodes.ADJ_IS_IMPORT_INVALID_DATE:
                    return new ValidationResult(
                         ValidationErrorCodes.InventoryAdjustmentDateError,
                         JSonPath.PathFor((InventoryAdjustment ia) => ia.Date),
                         Severity.Warning);
                default:
                    return base.TranslateHuxleyValidation(result, entity);
            }
        }

        private void MapLines(ApiCompanyFile apiCompanyFile, IList<IBuildItemEventLine> lines, IList<InventoryBuildLine> inventoryBuildLines, IDictionary<Guid, int> assetAccounts)
        {
            var service = apiCompanyFile.CreateService<IBuildItemEventService>();
            // ToList materialises the pairs here because the join reads lines lazily and lines is
            // cleared next.
            var mergedLines = lines.Join(inventoryBuildLines, orig => orig.Id, entry => entry.RowID, (orig, entry) => new { orig, entry })
                .Union(inventoryBuildLines.Where(entry => entry.RowID == 0)
                    .Select(entry => new { orig = BuildNewLine(service, apiCompanyFile, _itemKeysMap.Value[entry.Item.UID]), entry})).ToList();

            lines.Clear();

            foreach (var pair in mergedLines)
            {
                MapLine(apiCompanyFile, pair.orig, pair.entry, _itemKeysMap.Value, assetAccounts);

                lines.Add(pair.orig);
            }
        }

        /// <summary>
        /// Sets a default location only when the company file has a single location; otherwise the
        /// location comes from the request in MapLine.
        /// </summary>
        private IBuildItemEventLine BuildNewLine(IBuildItemEventService service, ApiCompanyFile apiCompanyFile, IItemLookup item)
        {
            var entity = service.GetNewLine();

            // Reading HasMultipleLocations queries the helper on first use only.
            if (!_itemData.HasMultipleLocations.Value)
            {
                entity.LocationId = CommandContext.SurrogateKeyHelper.GetDefaultLocationId(apiCompanyFile, item.IsInventoried);
            }

            return entity;
        }

        /// <summary>
        /// Copies a request line onto a Huxley line, using itemKeys and assetAccounts, both keyed
        /// by item UID. Job and location are written only when the request supplies them, so a
        /// value already on the line, such as BuildNewLine's default location, is otherwise kept.
        /// </summary>
        private void MapLine(ApiCompanyFile apiCompanyFile, IBuildItemEventLine line, InventoryBuildLine inventoryBuildLine, IDictionary<Guid, IItemLookup> itemKeys, IDictionary<Guid, int> assetAccounts)
        {
            line.Description = inventoryBuildLine.Memo;
            // A missing amount becomes 0. decimal.Round uses banker's rounding, so 10.005 becomes
            // 10.00 and 10.015 becomes 10.02; unit amounts keep six places.
            line.TotalAmount = decimal.Round(inventoryBuildLine.Amount.GetValueOrDefault(), 2);
            line.UnitCount = inventoryBuildLine.Quantity;
            line.UnitAmount = decimal.Round(inventoryBuildLine.UnitCost.GetValueOrDefault(), 6);
            line.ItemId = itemKeys[inventoryBuildLine.Item.UID].Id;
            // assetAccounts holds an entry only for items that ValidateLineInventoriedItem accepts
            // as inventoried.
            line.AccountId = assetAccounts[inventoryBuildLine.Item.UID];

            if (inventoryBuildLine.Job is not null)
            {
                line.JobId = CommandContext.SurrogateKeyHelper.GetJobId(apiCompanyFile, inventoryBuildLine.Job.UID);
            }

            if (inventoryBuildLine.Location is not null)
            {
                line.LocationId = CommandContext.SurrogateKeyHelper.GetLocationId(apiCompanyFile, inventoryBuildLine.Location.UID);
            }
        }

        /// <summary>
        /// Fills in whichever of Amount and UnitCost is missing and leaves a line that has both
        /// unchanged. Example: quantity 4 and amount 10 give a unit cost of 2.5; quantity 0 gives 0
        /// instead of dividing by zero.
        /// </summary>
        private void CalculateLine(InventoryBuildLine line)
        {
            if (line.Amount.HasValue && line.UnitCost.HasValue) { return; }

            if (line.Amount.HasValue)
            {
                line.UnitCost = line.Quantity != 0M 
                    ? line.Amount.Value / line.Quantity
                    : 0M;
            }
            else
            {
                // This branch needs UnitCost to be set, and ValidateLineUnitCostAndAmount rejects
                // lines where both values are null.
                line.Amount = line.UnitCost.Value * line.Quantity;
            }
        }
        /// <summary>
        /// Returns nothing for a line whose item is missing or unknown. A non-inventoried item may
        /// not name a location. For an inventoried item, a location is required when isNew is false
        /// and the company has several locations, and any location given must exist.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateLineLocation(InventoryBuildLine line, int index, bool isNew)
        {
            if (line?.Item?.UID is null || _itemKeysMap.Value.TryGetValue(line.Item.UID, out var item) == false || item is null)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var results = new List<ValidationResult>();

            if (item.IsInventoried == false)
            {
                return results.Concat(
                    LocationValidator.ValidateLocationMustNotBeSpecifiedForNonInventoriedItemWrapper(line.Location, _itemData.GetLocations, index, string.Empty));
            }

            if (isNew == false && _itemData.HasMultipleLocations.Value)
            {
                results.AddRange(
                    LocationValidator.ValidateLocationIsRequiredWrapper(line.Location, _itemData.GetLocations, index, string.Empty));
            }

            results.AddRange(
                LocationValidator.ValidateLocationIfSpecified(line.Location, _itemData.GetLocations, index, string.Empty));

            return results;
        }

        /// <summary>
        /// Treats an item as inventoried only when it has an asset account; null means the line
        /// passes.
        /// </summary>
        private static ValidationResult ValidateLineInventoriedItem(InventoryBuildLine line, IDictionary<Guid, int> assetAccounts)
        {
            var itemUID = line.Item.UID;
            if (assetAccounts.ContainsKey(itemUID))
            {
                return null;
            }
            return new ValidationResult(ValidationErrorCodes.InvalidType,
                $"The item {itemUID} is not inventoried and cannot be used for a Build Item transaction.",
                Severity.Error);
        }

        /// <summary>
        /// Returns null when at least one of the two values is given.
        /// </summary>
        private static ValidationResult ValidateLineUnitCostAndAmount(InventoryBuildLine line)
        {
            if (!(line.UnitCost is null) || !(line.Amount is null))
            {
                return null;
            }
            return new ValidationResult(ValidationErrorCodes.ItemTransaction_UnitCostOrAmount_Not_Specified,
                $"At least one of UnitCost or Amount need to be provided for every item.",
                Severity.Error);
        }
        /// <summary>
        /// Groups location lookups that are created once per build and loaded only when read.
        /// </summary>
        private class ItemDependentData
        {
            public Lazy<IDictionary<Guid, ILocationLookup>> GetLocations { get; }
            public Lazy<bool> HasMultipleLocations { get; }

            public ItemDependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, InventoryBuild inventoryBuild)
            {
                // Loads lookups only for the location UIDs named on the build's lines.
                GetLocations =
                    new Lazy<IDictionary<Guid, ILocationLookup>>(
                        () => commandContext.SurrogateKeyHelper.GetLocationKeysMap(apiCompanyFile,
                            inventoryBuild.Lines.Maybe<IEnumerable<InventoryBuildLine>, Guid[]>(lines => lines
                                .Where(l => l.Location is not null).Select(l => l.Location.UID).ToArray())));

                HasMultipleLocations = new Lazy<bool>(
                    () => commandContext.SurrogateKeyHelper.HasMultipleLocations(apiCompanyFile));
            }
        }

        /// <summary>
        /// Runs the category check, the duplicate RowID check and the per-line location checks, and
        /// returns all their results in one list. It also resets _itemKeysMap as a side effect.
        /// </summary>
        private List<ValidationResult> Validate(ApiCompanyFile apiCompanyFile, InventoryBuild inventoryBuild, IEnumerable<IBusinessObjectLine> huxleyLines)
        {
            // A build has at most one category, so this map is asked for zero or one UID.
            var categoryKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetCategoriesKeysMap(apiCompanyFile,
                    inventoryBuild.Category.Maybe(a => new [] { a }, Array.Empty<CategoryLink>())
                        .Select(a => a.UID).Distinct().ToArray()));

            // A null Lines collection is treated as empty here and in the steps below.
            var jobLinks = (inventoryBuild.Lines ?? Array.Empty<InventoryBuildLine>()).Where(l => l.Job != null).Select(l => l.Job).ToList();

            var jobKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile,
                    jobLinks.Select(a => a.UID)
                        .Distinct().ToArray()));

            var itemLinks = (inventoryBuild.Lines ?? Array.Empty<InventoryBuildLine>()).Where(l => l.Item != null).Select(l => l.Item).ToList();

            // Stored in the field so later mapping uses the same lookups that validation loaded.
            _itemKeysMap = new Lazy<IDictionary<Guid, IItemLookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile,
                    itemLinks.Select(a => a.UID).Distinct().ToArray()));

            var linesPath = JSonPath.PathFor<InventoryBuild, IEnumerable<InventoryBuildLine>>(ia => ia.Lines);
            var lineJobPath = JSonPath.PathFor<InventoryBuildLine, Guid>(ial => ial.Job.UID);
            var lineItemPath = JSonPath.PathFor<InventoryBuildLine, Guid>(ial => ial.Item.UID);
            var lineAmountPath = JSonPath.PathFor<InventoryBuildLine, decimal?>(ial => ial.Amount);
            var categoryValidationResults = CategoryValidator.ValidateNonNullCategoryExists(inventoryBuild.Category, categoryKeysMap,
                JSonPath.PathFor<InventoryBuild, Guid>(ia => ia.Category.UID));

            // Reports request lines that share a RowID, since MapLines pairs lines by RowID.
            var alphanumericValidationResults = HuxleyMappingValidator.ValidateNonDuplicateRowIds(
                (inventoryBuild.Lines ?? Array.Empty<InventoryBuildLine>()).ToList(),
                JSonPath.PathFor<InventoryBuild, IEnumerable<InventoryBuildLine>>(r => r.Lines));

            // A line counts as new when huxleyLines is null or empty; index is the line's position
            // in the request, passed on to the location validators.
            return categoryValidationResults
                .Concat(alphanumericValidationResults)
                .Concat((inventoryBuild.Lines ?? Array.Empty<InventoryBuildLine>()).ToList()
                    .SelectMany((line, index) => ValidateLineLocation(line, index, huxleyLines?.Any() != true)))
                .ToList();
        }
    }
}
