/*
 * Maps an API item-layout quote onto a Huxley sale quote aggregate. Header fields are copied in
 * MapApiEntityToHuxleyAggregate, which hands line mapping to the base class. Each line is filled
 * as an item line or as a service line, depending on its runtime type. Tax per line goes to the
 * item or service helper. MapApiEntityToHuxleyAggregate sets the Data and _taxService fields for
 * each request. Line mapping reads Data and tax calculation reads _taxService, so header mapping
 * has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2 {
    public partial class QuoteItemRepositoryCommandHelper : QuoteRepositoryCommandHelperBase<
        VALNEVIK.AccountRight.API.Version2.Contracts.QuoteItem, VALNEVIK.AccountRight.API.Version2.Contracts.QuoteItemLine>
    {
        /// <summary>
        /// Created fresh in each MapApiEntityToHuxleyAggregate call and passed to the line helpers
        /// in CalculateTaxOnLine as the accounting tax service.
        /// </summary>
        private VALNEVIK.Huxley.API.Services.Accounting.ITaxServiceLocal _taxService;

        public QuoteItemRepositoryCommandHelper(
            VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter,
            VALNEVIK.AccountRight.API.Adapter.Common.ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Holds the per-quote key maps, replaced on every header mapping so lookups only cover the
        /// current quote's lines.
        /// </summary>
        private QuoteItemRepositoryCommandHelper.DependentData Data { get; set; }

        public override ISaleQuote MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, QuoteItem apiEntity, ISaleQuote huxleyAggregate, params object[] args)
        {
            // The quote type is forced to Item before the base mapping runs, whatever the caller
            // sent.
            apiEntity.QuoteType = QuoteLayoutType.Item;
            _taxService = apiCompanyFile.CreateService<VALNEVIK.Huxley.API.Services.Accounting.ITaxServiceLocal>();
            // Must be set before base mapping, because line population indexes into these maps.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
            huxleyAggregate.Properties["Layout"] = new PropertyObject(VALNEVIK.Huxley.API.Enums.LayoutType.Item.GetHashCode());
            huxleyAggregate.Address = apiEntity.ShipToAddress;
            huxleyAggregate.DocumentActionIntended = Extensions.MapToDocumentAction(apiEntity.DeliveryStatus);
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
            return huxleyAggregate;
        }

        /// <summary>
        /// Checks the item interface first, so a line that implements both is filled as an item
        /// line. A line matching neither interface gets only the base mapping, which always runs
        /// last.
        /// </summary>
        protected override void MapSaleQuoteLine(ApiCompanyFile companyFile, QuoteItemLine line, ISaleQuoteLineBase huxleyLine, QuoteItem entity)
        {
            var itemLine = huxleyLine as ISaleQuoteItemLine;
            if (itemLine != null)
            {
                PopulateItemLine(huxleyLine, itemLine, line);
            }
            else
            {
                var serviceLine = huxleyLine as ISaleQuoteLine;
                if (serviceLine != null)
                {
                    PopulateServiceLine(serviceLine, line);
                }
            }
            base.MapSaleQuoteLine(companyFile, line, huxleyLine, entity);
        }

        private void PopulateItemLine(ISaleQuoteLineBase huxleyLine, ISaleQuoteItemLine itemLine, QuoteItemLine apiLine)
        {
            itemLine.Description = apiLine.Description;
            // RowVersion is turned into bytes for the change counter, which carries the
            // concurrency version back to Huxley.
            itemLine.ChangeCtr = BinaryExtensions.ToBytes(apiLine.RowVersion);
            itemLine.Amount.Value = apiLine.Total;

            // Item is required on item lines, and its UID must be in the map built from the
            // quote's own lines.
            var item = Data.GetItems.Value[apiLine.Item.UID];
            itemLine.ItemId = item.Id;
            bool isInventoried = item.IsInventoried;

            // Account rules only apply to new lines or when the caller marked the account as
            // supplied. Otherwise an existing line keeps its current account.
            if (huxleyLine.IsNew || apiLine.AccountSupplied)
            {
                int? incomeAccountId = ((ItemLookup)item).IncomeAccountId;
                if (apiLine.Account != null)
                {
                    // AccountId is assigned before the income-account check, so the line already
                    // holds the rejected account when the exception is thrown.
                    int accountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
                    itemLine.AccountId = accountId;
                    // Only inventoried items are held to their income account. For example, with
                    // item income account 12, a supplied account resolving to 15 throws, while 12
                    // passes. A non-inventoried item accepts either.
                    if (isInventoried && accountId != incomeAccountId)
                    {
                        throw new ValidationException(new List<ValidationResult>
                        {
                            new ValidationResult(ValidationErrorCodes.AccountMustBeItemIncomeAccount, "Account", Severity.Error)
                        });
                    }
                }
                else if (huxleyLine.IsNew)
                {
                    // With no account given, a new line defaults to the item's income account. An
                    // existing line marked as supplied but without an account is left unchanged.
                    itemLine.AccountId = incomeAccountId;
                }
            }

            // Job is optional: with no job the line's JobId becomes null, otherwise the job UID is
            // resolved through the lazy job map.
            itemLine.JobId = FunctionalExtensions.Maybe<JobLink, int?>(apiLine.Job, j => Data.GetJobs.Value[j.UID].Id, null);
            itemLine.PercentDiscount = apiLine.DiscountPercent;
            itemLine.UnitAmount.Value = apiLine.UnitPrice;
            itemLine.UnitCount = apiLine.ShipQuantity;
            itemLine.UnitOfMeasure = apiLine.UnitOfMeasure;
        }

        private void PopulateServiceLine(ISaleQuoteLine serviceLine, QuoteItemLine apiLine)
        {
            // Service lines inside an item quote are only accepted when the hybrid layout is
            // enabled.
            if (!UseHybridLayout)
            {
                throw new ValidationException(new[]
                {
                    new ValidationResult(ValidationErrorCodes.HybridLayoutNotSupported, "Hybrid Layout Is Not Supported.", Severity.Error)
                });
            }

            serviceLine.Description = apiLine.Description;
            serviceLine.ChangeCtr = BinaryExtensions.ToBytes(apiLine.RowVersion);
            serviceLine.Amount.Value = apiLine.Total;
            // Unlike item lines, service lines have no default account, so Account is indexed
            // directly and must be present.
            serviceLine.AccountId = Data.GetAccounts.Value[apiLine.Account.UID].Id;
            serviceLine.JobId = FunctionalExtensions.Maybe<JobLink, int?>(apiLine.Job, j => Data.GetJobs.Value[j.UID].Id, null);
            serviceLine.UnitOfMeasure = apiLine.UnitOfMeasure;
            // Service lines take their quantity from UnitCount, while item lines use ShipQuantity.
            serviceLine.UnitCount = apiLine.UnitCount;
            serviceLine.UnitAmount = apiLine.UnitPrice;
            serviceLine.PercentDiscount = apiLine.DiscountPercent;
        }

        protected override ISaleQuoteLineBase GetNewLine(ISaleQuoteService huxleyAggregateService, QuoteItemLine line)
        {
            // Only transaction lines are split by HybridType: Service gets a plain line and
            // anything else gets an item line. Other line types go to the base class.
            if (line.Type == QuoteLineType.Transaction)
            {
                if (line.HybridType == HybridType.Service)
                {
                    return huxleyAggregateService.GetNewLine();
                }
                return huxleyAggregateService.GetNewItemLine();
            }
            return base.GetNewLine(huxleyAggregateService, line);
        }

        protected override void CalculateTaxOnLine(ApiCompanyFile apiCompanyFile, QuoteItemLine quoteLine, ISaleQuote huxleyAggregate, ISaleQuoteFinancialLine financialLine, bool isTaxInclusive, ISaleQuoteServiceLocalTax taxServiceLocal)
        {
            // Lines are routed by runtime type: service lines go to the service helper, which
            // reads the API line through ICalculateAPIServiceLineModel. Every other financial line
            // is cast to an item line.
            var serviceLine = financialLine as ISaleQuoteLine;
            if (serviceLine != null)
            {
                Helpers.ServiceLineHelper.CalculateAmount<ISaleQuote, ISaleQuoteLine, ICalculateAPIServiceLineModel>(
                    new Helpers.CalculateServiceModel.CalculateSaleQuoteServiceLineModel(huxleyAggregate, serviceLine, (ICalculateAPIServiceLineModel)quoteLine),
                    isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
                return;
            }
            Helpers.ItemLineHelper.CalculateAmount<ISaleQuote, ISaleQuoteItemLine, QuoteItemLine>(
                new Helpers.CalculateItemModel.CalculateSaleQuoteItemLineModel(huxleyAggregate, (ISaleQuoteItemLine)financialLine, quoteLine),
                isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
        }

        protected override IEnumerable<ValidationResult> Validate(QuoteItem apiEntity, ISaleQuote huxleyAggregate)
        {
            // Line results are appended after the base results. A null Lines array adds nothing
            // instead of failing.
            return base.Validate(apiEntity, huxleyAggregate).Concat(
                FunctionalExtensions.Maybe<QuoteItemLine[], IEnumerable<ValidationResult>>(
                    apiEntity.Lines,
                    lines => lines.SelectMany<QuoteItemLine, ValidationResult>(ValidateLine),
                    Enumerable.Empty<ValidationResult>()));
        }

        /// <summary>
        /// Gathers, for one quote, the UIDs its lines reference and resolves them into
        /// surrogate-key maps.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, QuoteItem quote)
            {
                // Each map is built on first access to Value, so a quote with no service lines
                // never triggers the item lookup, and so on. UIDs are passed without removing
                // duplicates, and a null Lines array sends null to the helper.
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile,
                        FunctionalExtensions.Maybe<QuoteItemLine[], Guid[]>(quote.Lines,
                            lines => lines.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray(), null)));

                GetItems = new Lazy<IDictionary<Guid, IItemLookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile,
                        FunctionalExtensions.Maybe<QuoteItemLine[], Guid[]>(quote.Lines,
                            lines => lines.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray(), null)));

                GetAccounts = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetAccountsKeysMap(apiCompanyFile,
                        FunctionalExtensions.Maybe<QuoteItemLine[], Guid[]>(quote.Lines,
                            lines => lines.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray(), null)));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }

            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }

            public Lazy<IDictionary<Guid, ILookup>> GetAccounts { get; private set; }
        }
    }
}
