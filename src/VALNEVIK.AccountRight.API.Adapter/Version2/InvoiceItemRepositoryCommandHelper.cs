/*
 * Maps an item-layout invoice from the API onto a sale event aggregate and validates its lines.
 * MapApiEntityToHuxleyAggregate first sets up lazily loaded item and location lookups, then runs
 * the base mapping and fills in the shipping address. MapLines resolves surrogate keys and rejects
 * unresolved ones, then clears the aggregate's lines and rebuilds each line by its concrete type,
 * computing amounts and tax in local or foreign currency. The validation overrides decide which
 * foreign-currency field a line must carry, by its hybrid type. ItemData and _surrogateKeys are
 * shared state that the line-population methods read, so they must be assigned before those
 * methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using CalculateServiceModel = VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel;
using CalculateItemModel = VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InvoiceItemRepositoryCommandHelper : InvoiceRepositoryCommandHelperBase<InvoiceItem, InvoiceItemLine>
    {
        /// <summary>
        /// Holds per-invoice lookups wrapped in Lazy, so each query runs at most once per mapping
        /// and only when a line actually needs it.
        /// </summary>
        private class ItemDependentData
        {
            /// <summary>
            /// Item and location UIDs are collected only from lines whose Item or Location is
            /// non-null, so each map holds only the keys this invoice references.
            /// </summary>
            public ItemDependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, InvoiceItem invoice)
            {
                GetLocations = new Lazy<IDictionary<Guid, ILocationLookup>>(
                () => commandContext.SurrogateKeyHelper.GetLocationKeysMap(apiCompanyFile,
                    ((InvoiceWithLines<InvoiceItemLine>)invoice).Lines.Maybe(a => a.Where(l => l.Location != null).Select(l => l.Location.UID).ToArray())));
                // Whether the company file has more than one location; PopulateItemLine uses it to
                // decide if an existing sale may receive a default location.
                HasMultipleLocations = new Lazy<bool>(() => commandContext.SurrogateKeyHelper.HasMultipleLocations(apiCompanyFile));
                GetItems = new Lazy<IDictionary<Guid, IItemLookup>>(() => commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile,
                    ((InvoiceWithLines<InvoiceItemLine>)invoice).Lines.Maybe(a => a.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray())));
            }
            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }
            public Lazy<IDictionary<Guid, ILocationLookup>> GetLocations { get; private set; }
            public Lazy<bool> HasMultipleLocations { get; private set; }
        }

        /// <summary>
        /// Assigned by GetSurrogateKeys and read later by PopulateServiceLine through MapLine, so
        /// it must be filled before any service line is populated.
        /// </summary>
        private IDictionary<string, IDictionary<Guid, ILookup>> _surrogateKeys;

        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call; PopulateItemLine reads it, so it
        /// depends on that call having set it first.
        /// </summary>
        private ItemDependentData ItemData { get; set; }

        public InvoiceItemRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override InvoiceLayoutType InvoiceType
        {
            get { return InvoiceLayoutType.Item; }
        }

        /// <summary>
        /// Wraps the base mapping with item-layout state and a shipping address fallback.
        /// </summary>
        public override ISaleEvent MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile,
            InvoiceItem apiEntity,
            ISaleEvent huxleyAggregate,
            params object[] args)
        {
            // Must come before the base call because the line mapping reached through it reads
            // ItemData.
            ItemData = new ItemDependentData(CommandContext, apiCompanyFile, apiEntity);
            var aggregate = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
            // A null or empty ShipToAddress falls back to the card's default shipping address; a
            // missing CardId is passed as 0 by GetValueOrDefault.
            aggregate.Address = string.IsNullOrEmpty(apiEntity.ShipToAddress)
                ? CommandContext.SurrogateKeyHelper.GetDefaultShippingAddress(apiCompanyFile, aggregate.CardId.GetValueOrDefault())
                : apiEntity.ShipToAddress;
            return aggregate;
        }

        /// <summary>
        /// Checks lines of an update to a foreign-currency invoice and returns every problem found
        /// instead of throwing.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(
            IEnumerable<InvoiceItemLine> lines)
        {
            // No lines means nothing to check, so an empty result is returned.
            if (lines == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var validationResults = new List<ValidationResult>();

            // lineIndex advances for every line, including null and non-transaction ones, so
            // Lines[n] in a message matches the line's position in the request.
            int lineIndex = 0;
            foreach (InvoiceItemLine updateLine in lines)
            {
                // Only transaction lines are checked; header, total and other line types pass
                // without errors.
                if (updateLine != null && updateLine.Type == InvoiceLineType.Transaction)
                {
                    // A Default hybrid type gets one error and break ends the loop, so lines after
                    // it are not checked at all.
                    if (updateLine != null && updateLine.HybridType == HybridType.Default)
                    {
                        validationResults.Add(
                            new ValidationResult(
                                Error.CreateError(
                                    (int)ValidationErrorCodes.HandwrittenValidation,                                   
                                    message: "Account or Item is required for Hybrid mode",
                                    errorCode: ((int)ValidationErrorCodes.HandwrittenValidation).ToString(),
                                    httpStatusCode: "400",
                                    field: "HybridType")));
                        break;
                    }

                    // Any hybrid type other than Service reaching here (Default was handled above)
                    // needs UnitPriceForeign.
                    if (updateLine != null && updateLine.HybridType != HybridType.Service)
                    {
                        if (!updateLine.UnitPriceForeign.HasValue)
                        {
                            validationResults.Add(
                                new ValidationResult(
                                    Error.CreateError(
                                        (int)ValidationErrorCodes.HandwrittenValidation,
                                        message: ValidationCodeExtension.ToMessage(ValidationErrorCodes.HandwrittenValidation, JSonPath.PathFor<InvoiceItemLine, decimal?>(l => l.UnitPriceForeign)),
                                        field: string.Format("Lines[{0}].{1} is required for a foreign currency invoice with item layout", lineIndex, "UnitPriceForeign"),
                                        errorCode: ((int)ValidationErrorCodes.HandwrittenValidation).ToString(),
                                        httpStatusCode: "400")));
                        }
                    }
                    else if (updateLine != null && updateLine.HybridType == HybridType.Service)
                    {
                        // Service lines are priced by total, so they need TotalForeign instead of
                        // a unit price.
                        if (!updateLine.TotalForeign.HasValue)
                        {
                            validationResults.Add(
                                new ValidationResult(
                                    Error.CreateError(
                                        (int)ValidationErrorCodes.HandwrittenValidation,
                                        message: ValidationCodeExtension.ToMessage(ValidationErrorCodes.HandwrittenValidation, JSonPath.PathFor<InvoiceServiceLine, decimal?>(l => l.TotalForeign)),
                                        field: string.Format("Lines[{0}].{1} is required for a foreign currency invoice with service layout", lineIndex, "TotalForeign"),
                                        errorCode: ((int)ValidationErrorCodes.HandwrittenValidation).ToString(),
                                        httpStatusCode: "400"
                                    )));
                        }
                    }
                }
                lineIndex++;
            }

            return validationResults;
        }

        /// <summary>
        /// Local-currency updates need no extra line checks for this layout.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<InvoiceItemLine> lines)
        {
            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Checks lines of a foreign-currency POST, covering transaction and total lines.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<InvoiceItemLine> invoiceLines)
        {
            var validationResults = new List<ValidationResult>();


            // Builds a 400 result whose field text names the line. For example, Error("is required
            // ...", 2, "TotalForeign", code) yields field "Lines[2].TotalForeign is required ...",
            // and the message comes from the error code.
            ValidationResult Error(string template, int idx, string fieldName, ValidationErrorCodes errorCode)
            {
                int errorCodeHash = (int)errorCode;
                var message = string.Format("Lines[{0}].{1} {2}", idx, fieldName, template);
                var error = ValidationCodeExtension.ToMessage(errorCode);

                // The global:: prefix is needed because this local function, named Error, hides
                // the Error type inside the method.
                return new ValidationResult(global::VALNEVIK.AccountRight.API.Core.Base.Error.CreateError(errorCodeHash, message: error, field: message,
                        errorCode: errorCodeHash.ToString(), httpStatusCode: "400"));

            }

            // A null line list returns the empty result list.
            if (invoiceLines == null)
            {
                return validationResults;
            }

            // index counts only the filtered lines, so it is the position among transaction and
            // total lines. With lines [Header, Transaction], the transaction line is reported as
            // Lines[0].
            int index = 0;
            var invoiceTransactionLines = invoiceLines.Where(l => l.Type == InvoiceLineType.Transaction || l.Type == InvoiceLineType.Total);
            foreach (var updateLine in invoiceTransactionLines)
            {
                // Default hybrid type is an error only on transaction lines; a total line with
                // Default matches none of the branches and passes.
                if (updateLine.Type == InvoiceLineType.Transaction && updateLine.HybridType == HybridType.Default)
                {
                    validationResults.Add(Error("Account or Item is required for Hybrid mode", index, "HybridType", ValidationErrorCodes.HandwrittenValidation)); 
                }
                else if (updateLine.HybridType == HybridType.Item)
                {
                    // Item-type lines, whether transaction or total, need UnitPriceForeign.
                    if (!updateLine.UnitPriceForeign.HasValue)
                    {
                        validationResults.Add(Error("is required for a foreign currency invoice with item layout", index, "UnitPriceForeign", ValidationErrorCodes.HandwrittenValidation));                        
                    }
                }
                else if (updateLine.HybridType == HybridType.Service && updateLine.Type == InvoiceLineType.Transaction)
                {
                    // Service lines need TotalForeign only when they are transaction lines.
                    if (!updateLine.TotalForeign.HasValue)
                    {
                        validationResults.Add(Error("is required for a foreign currency invoice with service layout", index, "TotalForeign", ValidationErrorCodes.HandwrittenValidation));
                    }
                }
                index++;
            }

            return validationResults;
        }

        /// <summary>
        /// Extends the base surrogate key map with an "Account" entry and keeps the result in
        /// _surrogateKeys for the later line mapping.
        /// </summary>
        protected override IDictionary<string, IDictionary<Guid, ILookup>> GetSurrogateKeys(ApiCompanyFile companyFile,
            Tuple<InvoiceItemLine, ISaleEventLineBase>[] linesMap)
        {
            _surrogateKeys = base.GetSurrogateKeys(companyFile, linesMap);
            var accountMap = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                                                                                   linesMap.Where(t => t.Item1.Account != null).Select(t => t.Item1.Account.UID).ToArray());
            _surrogateKeys.Add("Account", accountMap);
            return _surrogateKeys;
        }

        /// <summary>
        /// Rebuilds the aggregate's lines from the API lines. All lookups and checks happen before
        /// the existing lines are cleared.
        /// </summary>
        protected override void MapLines(ApiCompanyFile companyFile, ISaleEvent huxleyAggregate, InvoiceWithLines<InvoiceItemLine> apiEntity)
        {
            // Pairs each API line with the aggregate line it will fill; every later map is built
            // from these pairs.
            var linesMap = PrepareForMapLines(companyFile, apiEntity, companyFile.CreateService<ISaleEventServiceLocalTax>(), huxleyAggregate);
            var itemsMap = CommandContext.SurrogateKeyHelper.GetItemsKeysMap(companyFile, linesMap.Where(t => t.Item1.Item != null).Select(t => t.Item1.Item.UID).ToArray<Guid>());
            var jobsMap = CommandContext.SurrogateKeyHelper.GetJobsKeysMap(companyFile,
                                                                           linesMap.Where(
                                                                               t => t.Item1.Job != null).Select(t => t.Item1.Job.UID).ToArray());
            var accountMap = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                                                                                  linesMap.Where(t => t.Item1.Account != null).Select(t => t.Item1.Account.UID).ToArray());
            var taxServiceLocal = companyFile.CreateService<ISaleEventServiceLocalTax>();
            // When the company file does not use the hybrid layout, any Service-type line rejects
            // the whole request before the aggregate is changed.
            if (!companyFile.CreateService<ICompanyPreferencesService>().GetPreferences().UseHybridLayout)
            {
                if (apiEntity.Lines != null && apiEntity.Lines.Any(x => x.HybridType == HybridType.Service))
                {
                    throw new ValidationException(new[] { new ValidationResult(
                               ValidationErrorCodes.HybridLayoutNotSupported,
                                "Hybrid Layout Is Not Supported.") });
                }
            }
            var taxService = companyFile.CreateService<ITaxServiceLocal>();
            // Sets the shared _surrogateKeys field that PopulateServiceLine later reads.
            _surrogateKeys = GetSurrogateKeys(companyFile, linesMap);

            //  Check if surrogates were resolved successfully.
            ValidationResult[] lineValidationResults = base.ValidateSurrogateKeysExistence(_surrogateKeys, linesMap.Select(x => x.Item1)).ToArray();

            // All unresolved keys are thrown together, and the throw comes before
            // huxleyAggregate.Lines.Clear(), so a failed lookup leaves the existing lines in
            // place.
            if (lineValidationResults.Any())
            {
                throw new ValidationException(lineValidationResults);
            }

            // One tax code lookup is shared by every line's tax calculation.
            var taxCodeLookup = new TaxCodeLookup(companyFile);

            //  Map

            // Clear all of the existing lines
            huxleyAggregate.Lines.Clear();

            // Lines are added back in linesMap order; only transaction lines get populated and
            // priced, while other types keep just their description.
            foreach (var lineMap in linesMap)
            {
                var apiLine = lineMap.Item1;
                var huxleyLine = lineMap.Item2;
                huxleyLine.Description = apiLine.Description;



                // The line is added before it is populated, so a later throw leaves the
                // aggregate's line list only partly rebuilt.
                huxleyAggregate.Lines.Add(huxleyLine);

                // Freights do not have RowVersion in API
                if (!(huxleyLine is ISaleEventFreightLine))
                {
                    // Non-freight lines take their change counter from the API RowVersion.
                    huxleyLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                }

                if (apiLine.Type == InvoiceLineType.Transaction)
                {
                    // Type tests run in order: service line, then item line, then freight. Each
                    // match uses continue to skip the other cases.
                    var serviceLine = huxleyLine as ISaleEventLine;
                    if (serviceLine != null)
                    {
                        PopulateServiceLine(serviceLine, apiLine, accountMap);
                        CalculateServiceLineAmount(companyFile, huxleyAggregate, serviceLine, apiEntity, apiLine, taxCodeLookup, taxServiceLocal, taxService);
                        continue;
                    }

                    var itemLine = huxleyLine as ISaleEventItemLine;
                    if (itemLine != null)
                    {
                        PopulateItemLine(companyFile, itemLine, apiLine, huxleyAggregate, itemsMap, accountMap, jobsMap);
                        CalculateItemLineAmount(companyFile, huxleyAggregate, itemLine, apiEntity, apiLine, taxCodeLookup, taxServiceLocal, taxService);
                        continue;
                    }

                    var freightLine = huxleyLine as ISaleEventFreightLine;
                    if (freightLine != null)
                    {
                        // Freight amounts are copied straight from the API totals, and only tax is
                        // then calculated.
                        freightLine.Amount.Value = apiLine.Total;
                        freightLine.AmountForeign = apiLine.TotalForeign;
                        CalculateTaxAmount(companyFile, lineMap, huxleyAggregate, freightLine, apiEntity.IsTaxInclusive, taxCodeLookup, taxServiceLocal);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the foreign or local calculation by the invoice's currency; both receive the
        /// same line model and tax services.
        /// </summary>
        private void CalculateServiceLineAmount(ApiCompanyFile companyFile, ISaleEvent huxleyAggregate, ISaleEventLine saleEventServiceLine, InvoiceWithLines<InvoiceItemLine> apiEntity, InvoiceItemLine apiLine, TaxCodeLookup taxCodeLookup, ISaleEventServiceLocalTax taxServiceLocal, ITaxServiceLocal taxService)
        {
            if (IsForeignInvoice(companyFile, apiEntity as InvoiceItem))
            {
                ServiceLineHelper.CalculateFXAmount(
                    new CalculateServiceModel.CalculateSaleInvoiceServiceLineModel(huxleyAggregate, saleEventServiceLine, apiLine),
                    apiEntity.IsTaxInclusive, taxCodeLookup, taxServiceLocal, taxService);
            }
            else
            {
                ServiceLineHelper.CalculateAmount(
                    new CalculateServiceModel.CalculateSaleInvoiceServiceLineModel(huxleyAggregate, saleEventServiceLine, apiLine),
                    apiEntity.IsTaxInclusive, taxCodeLookup, taxServiceLocal, taxService);
            }
        }

        /// <summary>
        /// Fills an item line's item, job, location, account and quantities, throwing a
        /// ValidationException when a referenced key cannot be resolved.
        /// </summary>
        private void PopulateItemLine(ApiCompanyFile apiCompanyFile, ISaleEventItemLine saleEventItemLine, InvoiceItemLine apiLine, ISaleEvent saleEvent,
            IDictionary<Guid, IItemLookup> itemsMap, IDictionary<Guid, ILookup> accountMap, IDictionary<Guid, ILookup> jobsMap)
        {
            IItemLookup item;
            // An item UID missing from itemsMap throws ItemNotFound.
            if (!itemsMap.TryGetValue(apiLine.Item.UID, out item))
            {
                throw new ValidationException(new List<ValidationResult> { new ValidationResult(ValidationErrorCodes.ItemNotFound, "Item") });
            }

            saleEventItemLine.ItemId = item.Id;
            // The job is looked up by indexer, so its UID must already be in jobsMap.
            saleEventItemLine.JobId = apiLine.Job != null ? (int?)jobsMap[apiLine.Job.UID].Id : null;

            // The inventoried flag comes from the lazy ItemData map, which triggers that query the
            // first time an item line needs it.
            bool isInventoried = ItemData.GetItems.Value[apiLine.Item.UID].IsInventoried;
            // Items that are not inventoried never carry a location.
            if (!isInventoried)
            {
                saleEventItemLine.LocationId = null;
            }
            else if (apiLine != null && apiLine.Location?.UID != null)
            {   // If inventory is tracked and there is location UID passed in, we need the Location Id in AccountRight.
                // An inventoried item with a supplied Location UID gets the location's id.
                saleEventItemLine.LocationId = ItemData.GetLocations.Value[apiLine.Location.UID].Id;
            }

            // If LocationUID is not passed in from API consumer, then locationId should be which ever is available to AccountRight or SurrogateKeyHelper
            if (!saleEventItemLine.LocationId.HasValue && isInventoried)
            {
                // A default location is applied only to new sales or single-location files; an
                // existing sale in a multi-location file keeps LocationId null.
                if (saleEvent.IsNew || !ItemData.HasMultipleLocations.Value)
                {
                    // Prefers the item's default sale location and falls back to the company
                    // default when that is null.
                    saleEventItemLine.LocationId = ((ItemLookup)ItemData.GetItems.Value[apiLine.Item.UID]).DefaultSaleLocationId
                        ?? CommandContext.SurrogateKeyHelper.GetDefaultLocationId(apiCompanyFile, ItemData.GetItems.Value[apiLine.Item.UID].IsInventoried);
                }
            }

            // The account is set only for new sales or when the request supplied an account.
            if (saleEvent.IsNew || apiLine.AccountSupplied)
            {
                // The item's income account is the default, and inventoried items are checked
                // against it.
                int? accountId = ((ItemLookup)item).IncomeAccountId;
                if (apiLine.Account != null)
                {
                    ILookup account;
                    if (!accountMap.TryGetValue(apiLine.Account.UID, out account))
                    {
                        throw new ValidationException(new List<ValidationResult> { new ValidationResult(ValidationErrorCodes.AccountNotFound, "Account") });
                    }

                    int apiAccountId = account.Id;
                    saleEventItemLine.AccountId = apiAccountId;

                    // For inventoried items, a supplied account that differs from the income
                    // account is rejected; AccountId has already been assigned when this throws.
                    if (isInventoried && apiAccountId != accountId)
                    {
                        throw new ValidationException(new List<ValidationResult> { new ValidationResult(
                            ValidationErrorCodes.InventoriedItemCannotUpdateAccount, "Account") });
                    }
                }
                else if (saleEvent.IsNew)
                {
                    // A new sale without an account gets the item's income account; an existing
                    // sale with no Account keeps its current AccountId.
                    saleEventItemLine.AccountId = accountId;
                }
            }

            // Discount, quantity and unit of measure are copied as given, with no check.
            saleEventItemLine.PercentDiscount = apiLine.DiscountPercent;
            saleEventItemLine.UnitCount = apiLine.ShipQuantity;
            saleEventItemLine.UnitOfMeasure = apiLine.UnitOfMeasure;
        }

        /// <summary>
        /// Fills a service line's mapped fields, account and unit pricing.
        /// </summary>
        private void PopulateServiceLine(ISaleEventLine saleEventServiceLine, InvoiceItemLine apiLine, IDictionary<Guid, ILookup> accountMap)
        {
            if (saleEventServiceLine != null)
            {
                ISaleEventLine line = saleEventServiceLine;

                // MapLine reads _surrogateKeys, so GetSurrogateKeys must have run earlier in
                // MapLines.
                MapLine(apiLine, line, _surrogateKeys);
                
                // A supplied account whose UID is missing from accountMap throws AccountNotFound;
                // with no Account, AccountId is left unchanged.
                if (apiLine.Account != null)
                {
                    ILookup account;
                    if (!accountMap.TryGetValue(apiLine.Account.UID, out account))
                    {
                        throw new ValidationException(new List<ValidationResult> { new ValidationResult(ValidationErrorCodes.AccountNotFound, "Account") });
                    }

                    line.AccountId = account.Id;
                }

                line.UnitCount = apiLine.UnitCount;
                line.UnitOfMeasure = apiLine.UnitOfMeasure;
                line.UnitAmount = apiLine.UnitPrice;
                line.UnitAmountForeign = apiLine.UnitPriceForeign;
                line.PercentDiscount = apiLine.DiscountPercent;
            }
        }

        /// <summary>
        /// Uses the base line when one is produced and otherwise falls back by hybrid type: Item
        /// gives an item line, Service gives a plain line, and any other type returns null.
        /// </summary>
        protected override ISaleEventLineBase BuildNewLine(InvoiceItemLine apiLine, ISaleEventService huxleyAggregateService)
        {
            ISaleEventLineBase line = base.BuildNewLine(apiLine, huxleyAggregateService);
            if (line == null)
            {
                if (apiLine.HybridType == HybridType.Item)
                {
                    line = huxleyAggregateService.GetNewItemLine();
                }
                else if (apiLine.HybridType == HybridType.Service)
                {
                    line = huxleyAggregateService.GetNewLine();
                }
            }
            return line;
        }

        /// <summary>
        /// Builds one calculation model from the sale, the line and the API line, then chooses the
        /// local or foreign calculation.
        /// </summary>
        private void CalculateItemLineAmount(ApiCompanyFile apiCompanyFile, ISaleEvent saleEvent, ISaleEventItemLine saleEventItemLine, InvoiceWithLines<InvoiceItemLine> invoice,
            InvoiceItemLine apiLine, TaxCodeLookup taxCodeLookup, ISaleEventServiceLocalTax service, ITaxServiceLocal taxService)
        {
            var hybridCalculateModel = new CalculateItemModel.CalculateSaleEventItemLineModel(saleEvent, saleEventItemLine, apiLine);

            if (!IsForeignInvoice(apiCompanyFile, invoice as InvoiceItem))
            {
                ItemLineHelper.CalculateAmount(hybridCalculateModel, invoice.IsTaxInclusive, taxCodeLookup, service, taxService);
            }
            else
            {
                ItemLineHelper.CalculateFXAmount(hybridCalculateModel, invoice.IsTaxInclusive, taxCodeLookup, service, taxService);
            }
        }

        /// <summary>
        /// Adds service-line checks to the base checks. The SelectMany index is the position among
        /// Service lines only, so the second service line is index 1 wherever it sits in the
        /// request.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys,
    IEnumerable<InvoiceItemLine> linesMap)
        {
            var map = linesMap
                .Where(x => x.HybridType == HybridType.Service)
                .SelectMany((line, index) => ValidateServiceLineSurrogateKeys(surrogateKeys, line, index));

            return base.ValidateSurrogateKeysExistence(surrogateKeys, linesMap).Concat(map);
        }
    }
}
