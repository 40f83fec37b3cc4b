/*
 * Checks and maps inventory adjustment requests from the API contract onto Huxley inventory
 * adjustment event lines. Validate builds lazy lookup maps from the request's links and stores the
 * item map in _itemKeysMap. ValidateLineLocation and MapLines read that map, so Validate must run
 * first. ItemData must be assigned before location checks or new lines use it.
 * TranslateHuxleyValidation turns Huxley validation codes into API error codes, and CalculateLine
 * fills in a missing amount or unit cost on a request line.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using ValidationCode = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using System.Collections.Generic;
using System.Linq;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InventoryAdjustmentRepositoryCommandHelper
    : CommandHelperBase4<IInventoryAdjustmentEvent, InventoryAdjustment, Huxley.API.Services.Entities.IInventoryAdjustmentEventService, ICommandContext>
    {
        /// <summary>
        /// Holds location lookups for the current adjustment. Both queries are wrapped in Lazy, so
        /// each runs only on first access to Value and its result is cached for later calls.
        /// </summary>
        private class ItemDependentData
        {
            public Lazy<IDictionary<Guid, ILocationLookup>> GetLocations { get; }
            public Lazy<bool> HasMultipleLocations { get; }

            public ItemDependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, InventoryAdjustment inventoryAdjustment)
            {
                // The map is keyed by location UID and built only from lines whose Location is
                // set.
                GetLocations = new Lazy<IDictionary<Guid, ILocationLookup>>(
                    () => commandContext
                            .SurrogateKeyHelper
                            .GetLocationKeysMap(
                                apiCompanyFile,
                                inventoryAdjustment.Lines
                                    .Maybe(a => a.Where(l => l.Location != null).Select(l => l.Location.UID).ToArray())));
                HasMultipleLocations = new Lazy<bool>(() => commandContext.SurrogateKeyHelper.HasMultipleLocations(apiCompanyFile));
            }
        }
        /// <summary>
        /// Item lookups keyed by item UID. Each Validate call replaces this field. Until Validate
        /// has run it is null, and reading Value throws.
        /// </summary>
        private Lazy<IDictionary<Guid, IItemLookup>> _itemKeysMap;

        public InventoryAdjustmentRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
			: base(requestLogWriter, commandContext)
		{

        }

        private ItemDependentData ItemData { get; set; }

        /// <summary>
        /// Returns no results when the line or its item is missing, or when the item UID is not in
        /// the item map. Unknown items therefore get no location checks here.
        /// </summary>
        public IEnumerable<ValidationResult> ValidateLineLocation(InventoryAdjustmentLine line, int index, bool isNew)
        {
            if (line?.Item?.UID == null || !_itemKeysMap.Value.TryGetValue(line.Item.UID, out var item) || item == null)
                return Enumerable.Empty<ValidationResult>();

            var validations = new List<ValidationResult>();

            // A non-inventoried item is only checked for having no location, and the inventoried
            // rules below are skipped.
            if (!item.IsInventoried)
            {
                validations.AddRange(LocationValidator.ValidateLocationMustNotBeSpecifiedForNonInventoriedItemWrapper(line.Location, ItemData.GetLocations, index, JSonPath.PathFor<InventoryAdjustment, IEnumerable<InventoryAdjustmentLine>>(ia => ia.Lines)));

                return validations;
            }

            // When isNew is false and the company file has more than one location, a line without
            // a Location fails this check.
            if (!isNew && ItemData.HasMultipleLocations.Value)
            {
                validations.AddRange(LocationValidator.ValidateLocationIsRequiredWrapper(line.Location, ItemData.GetLocations, index, JSonPath.PathFor<InventoryAdjustment, IEnumerable<InventoryAdjustmentLine>>(ia => ia.Lines)));
            }

            // Runs for every inventoried item and validates the location only when one is given.
            validations.AddRange(LocationValidator.ValidateLocationIfSpecified(line.Location, ItemData.GetLocations, index, JSonPath.PathFor<InventoryAdjustment, IEnumerable<InventoryAdjustmentLine>>(ia => ia.Lines)));

            return validations;
        }

        /// <summary>
        /// Collects request-level validation results before mapping. It also sets _itemKeysMap as a
        /// side effect, which later steps depend on.
        /// </summary>
        private List<ValidationResult> Validate(
            ApiCompanyFile apiCompanyFile,
            InventoryAdjustment inventoryAdjustment,
            IEnumerable<IBusinessObjectLine> huxleyLines)
        {
            // A null Lines collection is treated as empty, so the validators below receive no
            // lines instead of null.
            var invAdjLines = (inventoryAdjustment.Lines ?? Enumerable.Empty<InventoryAdjustmentLine>()).ToList();

            var accountLinks = invAdjLines
                .Where(l => l.Account != null)
                .Select(l => l.Account)
                .ToList();

            var accountsKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                    apiCompanyFile,
                    accountLinks
                        .Select(a => a.UID)
                        .Distinct()
                        .ToArray()));

            // A present category becomes a one-element array, and a null category becomes an empty
            // array.
            var categoryLinks =
                inventoryAdjustment.Category.Maybe(a => new[] { a }, new CategoryLink[] { });

            var categoriesKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetCategoriesKeysMap(
                    apiCompanyFile,
                    categoryLinks
                        .Select(a => a.UID)
                        .Distinct()
                        .ToArray()));

            var jobLinks = invAdjLines
                .Where(l => l.Job != null)
                .Select(l => l.Job)
                .ToList();

            var jobKeysMap = new Lazy<IDictionary<Guid, ILookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetJobsKeysMap(
                    apiCompanyFile,
                    jobLinks
                        .Select(a => a.UID)
                        .Distinct()
                        .ToArray()));

            var itemLinks = invAdjLines
                .Where(l => l.Item != null)
                .Select(l => l.Item)
                .ToList();

            // Assigned to the field rather than to a local, so that MapLines and
            // ValidateLineLocation reuse the same cached lookup.
            _itemKeysMap = new Lazy<IDictionary<Guid, IItemLookup>>(() =>
                CommandContext.SurrogateKeyHelper.GetItemsKeysMap(
                    apiCompanyFile,
                    itemLinks
                        .Select(a => a.UID)
                        .Distinct()
                        .ToArray()));

            //
            // Paths
            //
            var linesPath = JSonPath.PathFor<InventoryAdjustment, IEnumerable<InventoryAdjustmentLine>>(ia => ia.Lines);
            var lineJobPath = JSonPath.PathFor<InventoryAdjustmentLine, Guid>(ial => ial.Job.UID);
            var lineItemPath = JSonPath.PathFor<InventoryAdjustmentLine, Guid>(ial => ial.Item.UID);
            var lineAmountPath = JSonPath.PathFor<InventoryAdjustmentLine, decimal?>(ial => ial.Amount);
            var lineAccountPath = JSonPath.PathFor<InventoryAdjustmentLine, AccountLink>(ial => ial.Account);
            var lineAccountUidPath = JSonPath.PathFor<InventoryAdjustmentLine, Guid>(ial => ial.Account.UID);

            // The category check, the duplicate RowID check and the per-line location checks are
            // chained in that order. ToList forces them all to run now, including the lazy lookups
            // they touch.
            return
                CategoryValidator
                    .ValidateNonNullCategoryExists(
                        inventoryAdjustment.Category,
                        categoriesKeysMap,
                        JSonPath.PathFor<InventoryAdjustment, Guid>(ia => ia.Category.UID))
                    .Concat(
                        HuxleyMappingValidator
                            .ValidateNonDuplicateRowIds(
                                invAdjLines,
                                JSonPath.PathFor<InventoryAdjustment, IEnumerable<InventoryAdjustmentLine>>(r => r.Lines)))
                    .Concat(
                        invAdjLines.SelectMany((line, index) => ValidateLineLocation(line, index, huxleyLines.IsNew())))
                    .ToList();
        }

        /// <summary>
        /// Checks the codes in order and returns on the first match. Any code not listed falls
        /// through to the base translation.
        /// </summary>
        public override ValidationResult TranslateHuxleyValidation(Huxley.API.Core.Validation.IValidationResult result, InventoryAdjustment entity)
        {
            if (result.Code == ValidationCode.InventoryAdjustmentTotalZero)
                return new ValidationResult(ValidationErrorCodes.InventoryAdjustmentTotalZero, JSonPath.PathFor<InventoryAdjustmentLine, decimal>(sm => sm.Quantity));

            if (result.Code == ValidationCode.MissingLocationName)
                return new ValidationResult(ValidationErrorCodes.MissingLocationName, String.Empty);

            if (result.Code == ValidationCode.DuplicatedLocationName)
                return new ValidationResult(ValidationErrorCodes.DuplicatedLocationName, String.Empty);

            if (result.Code == ValidationCode.InvoiceMustNotHaveJobAccount)
                return new ValidationResult(ValidationErrorCodes.AccountLinkMustNotHaveJob, JSonPath.PathFor<InventoryAdjustmentLine, AccountLink>(ial => ial.Account));

            if (result.Code == ValidationCode.InvoiceMustHaveJobAccount)
                return new ValidationResult(ValidationErrorCodes.AccountLinkMustHaveJob, JSonPath.PathFor<InventoryAdjustmentLine, AccountLink>(ial => ial.Account));

            // A floored period ending balance is reported against Date as a warning, not as an
            // error.
            if (result.Code == ValidationCode.FlooredPeriodEndingBalance)
                return new ValidationResult(ValidationErrorCodes.InventoryAdjustmentDateInPast, JSonPath.PathFor<InventoryAdjustment, DateTime>(ia => ia.Date), Severity.Warning);

            return base.TranslateHuxleyValidation(result, entity);
        }

        /// <summary>
        /// Rebuilds the event's line list from the request. Each existing event line is paired with
        /// the request line whose RowID equals its Id. Each request line with RowID 0 gets a fresh
        /// event line. An existing event line with no matching request line is dropped, and so is a
        /// request line whose nonzero RowID matches nothing.
        /// </summary>
        private void MapLines(
            ApiCompanyFile apiCompanyFile,
            IList<IInventoryAdjustmentEventLine> lines,
            IList<InventoryAdjustmentLine> inventoryAdjustmentLines)
        {
            var service = apiCompanyFile.CreateService<Huxley.API.Services.Entities.IInventoryAdjustmentEventService>();
            var existingLines = from orig in lines
                join entry in inventoryAdjustmentLines on orig.Id equals entry.RowID
                select new
                {
                    orig, 
                    entry
                };

            var newLines = from entry in inventoryAdjustmentLines.Where(entry => entry.RowID == 0)
                select new
                {
                    // Indexing the map throws if the item UID was not looked up during Validate.
                    orig = BuildNewLine(
                        service,
                        apiCompanyFile,
                        _itemKeysMap.Value[entry.Item.UID]),
                    entry
                };

            // The queries are deferred. Materialising them here is required because lines is
            // cleared next, and a join evaluated after Clear would find no existing lines.
            var origLines = existingLines.Union(newLines).ToList();

            // Matched existing lines are re-added first, then new lines, each after its fields are
            // overwritten from the request.
            lines.Clear();
            foreach (var pair in origLines)
            {
                MapLine(apiCompanyFile, pair.orig, pair.entry, _itemKeysMap.Value);
                lines.Add(pair.orig);
            }
        }

        /// <summary>
        /// A default location is set only when the company file has a single location. With several
        /// locations, the location comes only from the request through MapLine.
        /// </summary>
        private IInventoryAdjustmentEventLine BuildNewLine(Huxley.API.Services.Entities.IInventoryAdjustmentEventService service, ApiCompanyFile apiCompanyFile,
            IItemLookup item)
        {
            var orig = service.GetNewLine();
            if (!ItemData.HasMultipleLocations.Value)
                orig.LocationId = CommandContext.SurrogateKeyHelper.GetDefaultLocationId(apiCompanyFile, item.IsInventoried);

            return orig;
        }

        /// <summary>
        /// Copies the request values onto the event line. Account, job and location are written
        /// only when the request gives them, so an existing line keeps its earlier values
        /// otherwise.
        /// </summary>
        private void MapLine(
            ApiCompanyFile apiCompanyFile,
            IInventoryAdjustmentEventLine eventLine,
            InventoryAdjustmentLine sourceLine,
            IDictionary<Guid, IItemLookup> itemKeys)
        {
            eventLine.Description = sourceLine.Memo;

            // A null Amount becomes 0. Math.Round uses banker's rounding by default, so 12.345
            // becomes 12.34.
            eventLine.TotalAmount = Math.Round(sourceLine.Amount.GetValueOrDefault(), 2);

            eventLine.UnitCount = sourceLine.Quantity;
            // Unit cost keeps six decimals, so 1.2345675 becomes 1.234568.
            eventLine.UnitAmount = Math.Round(sourceLine.UnitCost.GetValueOrDefault(), 6);
            eventLine.ItemId = itemKeys[sourceLine.Item.UID].Id;

            if (sourceLine.Account != null)
                eventLine.AccountId = CommandContext.SurrogateKeyHelper.GetAccountId(apiCompanyFile, sourceLine.Account.UID);

            if (sourceLine.Job != null)
                eventLine.JobId = CommandContext.SurrogateKeyHelper.GetJobId(apiCompanyFile, sourceLine.Job.UID);

            if (sourceLine.Location != null)
                eventLine.LocationId = CommandContext.SurrogateKeyHelper.GetLocationId(apiCompanyFile, sourceLine.Location.UID);
        }

        /// <summary>
        /// Completes Amount and UnitCost from each other, from Quantity, or from the item's average
        /// cost. It changes the request line in place.
        /// </summary>
        private void CalculateLine(
            ApiCompanyFile companyFile,
            InventoryAdjustmentLine line)
        {
            // When both values are supplied, they are kept as given, even if they disagree with
            // Quantity.
            if (line.Amount.HasValue && line.UnitCost.HasValue)
                return;

            // For example, an Amount of 100 and a Quantity of 8 give a UnitCost of 12.5. A zero
            // Quantity skips this step to avoid division by zero.
            if (line.Amount.HasValue && line.Quantity != 0)
                line.UnitCost = line.Amount.Value/line.Quantity;
            else
            {
                // With Amount 50, Quantity 0 and no UnitCost, only the average cost is filled in,
                // and Amount stays 50.
                if (!line.UnitCost.HasValue)
                    line.UnitCost = CommandContext.SurrogateKeyHelper.GetAverageCostOfItem(companyFile, line.Item.UID);

                // For example, an average cost of 2.5 and a Quantity of 4 give an Amount of 10.
                if (!line.Amount.HasValue)
                    line.Amount = line.UnitCost.Value*line.Quantity;
            }    
        }
    }
}
