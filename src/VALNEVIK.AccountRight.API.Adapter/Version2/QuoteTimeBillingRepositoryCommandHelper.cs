/*
 * Maps a time-billing sale quote from the API contract onto the internal sale quote aggregate. It
 * fills the header fields and turns each line into either an item line or an activity line.
 * MapApiEntityToHuxleyAggregate must run first, because it creates the tax service and the
 * DependentData lookup cache that the per-line methods read. Gaps among units or hours, rate and
 * total on a line are filled from the other values, with rates rounded to six places and totals to
 * two. A static helper reworks the tax-inclusive and exclusive unit amounts of a sale event time
 * billing line, and validation appends per-line results to the base checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Core.Utilities;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class QuoteTimeBillingRepositoryCommandHelper
		: QuoteRepositoryCommandHelperBase<QuoteTimeBilling, QuoteTimeBillingLine>
    {
        #region Private Fields

        /// <summary>
        /// Created for the company file on every MapApiEntityToHuxleyAggregate call and passed to
        /// activity pricing, where it grosses up default rates on tax-inclusive quotes; it stays
        /// null until that call.
        /// </summary>
        private ITaxServiceLocal _taxService;

        #endregion

        #region Constructors

        public QuoteTimeBillingRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext):base(requestLogWriter,commandContext)
        {
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Replaced on every mapping call, so lookups never carry over between quotes; the line
        /// methods dereference it without a null check and so depend on the mapping call having
        /// run.
        /// </summary>
        private DependentData Data { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The quote type, tax service and lookup cache are set before the base mapping so that
        /// they are ready for the line methods. After the base mapping returns, the layout,
        /// address, comment and delivery fields are written over the aggregate.
        /// </summary>
        public override ISaleQuote MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile,
            QuoteTimeBilling apiEntity,
            ISaleQuote huxleyAggregate,
            params object[] args)
        {
            // Quote Type
            apiEntity.QuoteType = VALNEVIK.AccountRight.API.Version2.Contracts.QuoteLayoutType.TimeBilling;

            // TaxService
            _taxService = apiCompanyFile.CreateService<ITaxServiceLocal>();

            // Data
            Data = new DependentData(this.CommandContext, apiCompanyFile, apiEntity);

            // Runs after Data and _taxService are assigned, because the line pricing below reads
            // both of them.
            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            //Default Layout variable
            huxleyAggregate.Properties["Layout"] = new PropertyObject(Huxley.API.Enums.LayoutType.TimeBilling.GetHashCode());

            huxleyAggregate.Address = apiEntity.ShipToAddress;
            huxleyAggregate.Comment = apiEntity.Comment;

            // Delivery Status
            huxleyAggregate.ShippingMethodId = base.CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod);
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            // The API delivery status is translated into the aggregate's intended document action.
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();

            return huxleyAggregate;
        }

        #endregion

        /// <summary>
        /// Shared fields are copied first; pricing then depends on the runtime type of the line
        /// that GetNewLine produced. The base mapping still runs when huxleyLine is null.
        /// </summary>
        protected override void MapSaleQuoteLine(
                    ApiCompanyFile companyFile,
                    QuoteTimeBillingLine apiLine,
                    ISaleQuoteLineBase huxleyLine,
                    QuoteTimeBilling entity)
        {
            if (null != huxleyLine)
            {
                huxleyLine.Description = apiLine.Description;
                // The API row version is stored as the line's change counter bytes.
                huxleyLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                huxleyLine.Date = apiLine.Date;

                // An item line and an activity line are handled by separate branches, and a line
                // matching neither gets only the shared fields.
                ISaleQuoteItemLine saleQuoteItemLine = huxleyLine as ISaleQuoteItemLine;
                if (null != saleQuoteItemLine)
                {
                    CalculateItemLineAmount(companyFile, saleQuoteItemLine, apiLine);
                }

                ISaleQuoteTimeBillingLine saleQuoteTimeBillingLine = huxleyLine as ISaleQuoteTimeBillingLine;
                if (null != saleQuoteTimeBillingLine)
                {
                    // A fresh TaxCodeLookup is built for each activity line and passed along with
                    // the quote's tax-inclusive flag.
                    CalculateActivityLineAmount(saleQuoteTimeBillingLine, apiLine,
                        new TaxCodeLookup(companyFile), _taxService, entity.IsTaxInclusive);
                }
            }

            base.MapSaleQuoteLine(companyFile, apiLine, huxleyLine, entity);
        }

        /// <summary>
        /// PrepareItemLine mutates apiLine before anything is read, so Units and Rate are non-null
        /// afterwards. A line with no Item returns after that preparation without touching the
        /// aggregate line. Item and job UIDs are resolved through the lazy dictionaries, and a UID
        /// missing from a map makes the indexer throw.
        /// </summary>
        private void CalculateItemLineAmount(ApiCompanyFile apiCompanyFile, ISaleQuoteItemLine saleQuoteItemLine,
                                             QuoteTimeBillingLine apiLine)
        {
            PrepareItemLine(apiLine);

            if (apiLine.Item == null) return;
            var itemLookup = Data.GetItems.Value[apiLine.Item.UID];

            saleQuoteItemLine.ItemId = itemLookup.Id;
            // The income account is read from the concrete ItemLookup type, so the lookup is cast
            // before the account is taken.
            saleQuoteItemLine.AccountId = ((ItemLookup) itemLookup).IncomeAccountId;

            saleQuoteItemLine.JobId = apiLine.Job.Maybe(j => (int?) Data.GetJobs.Value[j.UID].Id);
            // Time-billing item lines never carry a discount.
            saleQuoteItemLine.PercentDiscount = decimal.Zero;
            saleQuoteItemLine.UnitAmount.Value = apiLine.Rate.GetValueOrDefault();
            saleQuoteItemLine.UnitCount = apiLine.Units.GetValueOrDefault();
            saleQuoteItemLine.TotalAmount.Value = apiLine.Total;
        }

        /// <summary>
        /// Fills missing pricing values in place. For example, units 3 with no rate and a supplied
        /// total of 100 give a rate of 33.333333, and the total stays 100. Missing units become 0
        /// and a missing rate becomes 0. A line with units 1, a rate of 10.125 and no supplied
        /// total gets a total of 10.13, because rounding is away from zero.
        /// </summary>
        private void PrepareItemLine(QuoteTimeBillingLine apiLine)
        {
            var defaultRate = default(decimal);

            if (apiLine.Units.HasValue)
            {
                if (!apiLine.Rate.HasValue)
                {
                    // The zero check keeps the rate derivation from dividing by zero; with zero
                    // units the rate simply becomes 0.
                    if (apiLine.TotalSupplied && apiLine.Units != decimal.Zero)
                        apiLine.Rate = Math.Round(apiLine.Total/apiLine.Units.GetValueOrDefault(), 6,
                                                  MidpointRounding.AwayFromZero);
                    else
                        apiLine.Rate = defaultRate;
                }
            }
            else
            {
                apiLine.Units = decimal.Zero;
                if (!apiLine.Rate.HasValue)
                {
                    apiLine.Rate = defaultRate;
                }
            }

            // A supplied total is never recalculated, even when it disagrees with rate times
            // units.
            if (!apiLine.TotalSupplied)
                apiLine.Total = Math.Round(apiLine.Rate.GetValueOrDefault()*apiLine.Units.GetValueOrDefault(), 2,
                                           MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The activity lookup is cast to ActivityLookup to reach its rate settings and income
        /// account. Hours become the unit count, and the derived rate is stored in either the
        /// inclusive or the exclusive unit amount, depending on the quote's tax mode.
        /// </summary>
        private void CalculateActivityLineAmount(ISaleQuoteTimeBillingLine saleQuoteTimeBillingLine,
                                                 QuoteTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService,
                                                 bool isTaxInclusive)
        {
            var activity = (ActivityLookup) Data.GetActivities.Value[apiLine.Activity.UID];
            PrepareActivityLine(apiLine, taxCodeLookup, taxService, activity, isTaxInclusive);

            saleQuoteTimeBillingLine.ActivityId = activity.Id;
            saleQuoteTimeBillingLine.AccountId = activity.IncomeAccountId;

            saleQuoteTimeBillingLine.JobId = apiLine.Job.Maybe(j => (int?) Data.GetJobs.Value[j.UID].Id);
            saleQuoteTimeBillingLine.UnitCount = apiLine.Hours.GetValueOrDefault();
            saleQuoteTimeBillingLine.Amount.Value = apiLine.Total;

            // On tax-inclusive quotes the nullable rate goes into UnitAmountInclusive as it is,
            // and UnitAmount is left untouched here.
            if (isTaxInclusive)
                saleQuoteTimeBillingLine.UnitAmountInclusive = apiLine.Rate;
            else
                saleQuoteTimeBillingLine.UnitAmount.Value = apiLine.Rate.GetValueOrDefault();
        }

        /// <summary>
        /// Chooses a default rate from the activity's rate source; a source matching no case leaves
        /// the default at 0. Hours, rate and total are then filled in the same way as for item
        /// lines, except that a missing rate falls back to that default rate, converted for tax.
        /// </summary>
        private void PrepareActivityLine(QuoteTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup,
                                         ITaxServiceLocal taxService, ActivityLookup activity,
                                         bool isTaxInclusive)
        {
            var defaultRate = default(decimal);

            switch (activity.RateToUse)
            {
                case (int) ActivityRateSource.UseActivityRate:
                    {
                        defaultRate = activity.Rate.GetValueOrDefault();
                    }
                    break;

                case (int) ActivityRateSource.None:
                    {
                        defaultRate = decimal.Zero;
                    }
                    break;

                // The first selling details record of the customer supplies the billing rate, and
                // 0 is used when the details or the record are absent. Reading Customer.Value
                // triggers the customer lookup the first time.
                case (int) ActivityRateSource.UseCustomerRate:
                    {
                        defaultRate =
                            Data.Customer.Value.CustomerSellingDetailsUsingCustomer.Maybe(
                                s => s.FirstOrDefault().Maybe(a => a.BillingRate, decimal.Zero), decimal.Zero);
                    }
                    break;
            }

            if (apiLine.Hours.HasValue)
            {
                if (!apiLine.Rate.HasValue)
                {
                    // For example, 4 hours with a supplied total of 250 and no rate give a rate of
                    // 62.5.
                    if (apiLine.TotalSupplied && apiLine.Hours != decimal.Zero)
                        apiLine.Rate = Math.Round(apiLine.Total/apiLine.Hours.GetValueOrDefault(), 6,
                                                  MidpointRounding.AwayFromZero);
                    else
                        apiLine.Rate = CalculateDefaultRate(defaultRate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup,
                                                            taxService);
                }
            }
            else
            {
                apiLine.Hours = decimal.Zero;
                if (!apiLine.Rate.HasValue)
                {
                    apiLine.Rate = CalculateDefaultRate(defaultRate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup,
                                                        taxService);
                }
            }

            if (!apiLine.TotalSupplied)
                apiLine.Total = Math.Round(apiLine.Rate.GetValueOrDefault()*apiLine.Hours.GetValueOrDefault(), 2,
                                           MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Exclusive quotes get the base rate unchanged. On inclusive quotes the effective tax
        /// amount is added, computed for the client's current date with the tax code from the link,
        /// or with no tax code when the link is null. For example, if the transaction yields 10 of
        /// tax on a base of 100, the rate becomes 110.
        /// </summary>
        private static decimal CalculateDefaultRate(decimal baseRate, bool isTaxInclusive, TaxCodeLink taxCodeLink,
                                                    TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService)
        {
            if (!isTaxInclusive)
                return baseRate;

            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            var taxTransaction = taxService.CreateTaxTransaction(taxCode, DateUtility.TodayForClient.Invoke(), baseRate,
                                                                 true, true);
            return baseRate + taxTransaction.EffectiveTaxAmount.Value;
        }

        #region SaleEvent Calculate Amount Methods

        /// <summary>
        /// Recomputes tax for a time billing line of a sale event. The line's position comes from
        /// IndexOf on the event's lines, so a line that is not in the list gives -1. On inclusive
        /// events the current unit amount is treated as the inclusive price, tax is set from the
        /// line amount, and the exclusive unit amount is then derived. On exclusive events the
        /// inclusive price is cleared before tax is set.
        /// </summary>
        public static void CalculateAmount(ISaleEvent saleEvent,
                                           ISaleEventTimeBillingLine itemLine, bool isTaxInclusive,
                                           TaxCodeLink taxCodeLink, TaxCodeLookup taxCodeLookup,
                                           ITaxLocalOnlyService<ISaleEvent> service,
                                           ITaxServiceLocal taxService)
        {
            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            int lineNumber = saleEvent.Lines.IndexOf(itemLine);
            
            if (isTaxInclusive)
            {
                // This copy must happen before UnitAmount is overwritten below, because the
                // exclusive calculation reads it back from UnitAmountInclusive.
                itemLine.UnitAmountInclusive = itemLine.UnitAmount.Value;
                service.SetTaxLocally(saleEvent, lineNumber, taxCode, itemLine.Amount.Value,
                                      taxCodeLookup.TaxCodes);

                itemLine.UnitAmount.Value =
                    ItemLineHelper.GetExclusiveUnitAmount(taxCode, taxService, itemLine.UnitCount,
                                                          0, itemLine.Amount.Value,
                                                          itemLine.UnitAmountInclusive.GetValueOrDefault());
            }
            else
            {
                itemLine.UnitAmountInclusive = null;
                service.SetTaxLocally(saleEvent, lineNumber, taxCode,
                                      taxCodeLookup.TaxCodes);
            }
        }

        #endregion

        #region Hauxley Service to Map to Aggregate

        /// <summary>
        /// For time-billing lines, an Activity takes precedence over an Item when both are set.
        /// Other line types, or time-billing lines with neither reference, fall through to the base
        /// class.
        /// </summary>
        protected override ISaleQuoteLineBase GetNewLine(ISaleQuoteService huxleyAggregateService,
                                                         QuoteTimeBillingLine line)
        {
            if (line.Type == QuoteLineType.TimeBilling)
            {
                if (line.Activity != null) return huxleyAggregateService.GetNewTimeBillingLine();
                if (line.Item != null) return huxleyAggregateService.GetNewItemLine();
            }
            return base.GetNewLine(huxleyAggregateService, line);
        }

        #endregion

        #region Validate 

        /// <summary>
        /// Base results come first, followed by one set of line results per index under the "Lines"
        /// property name. A null Lines collection contributes nothing.
        /// </summary>
        protected override IEnumerable<ValidationResult> Validate(QuoteTimeBilling apiEntity, ISaleQuote huxleyAggregate)
        {
            return base.Validate(apiEntity, huxleyAggregate).Concat(apiEntity.Lines
                .Maybe(t => t.SelectMany((line, i) => ValidateLines(appEntity: apiEntity, huxleyEntity: huxleyAggregate, entityIndex: i, propertyName: "Lines")),
                       Enumerable.Empty<ValidationResult>()));
        }

        #endregion

        #region Dependent Data

        /// <summary>
        /// Holds lazily built surrogate key maps for the quote's jobs, items and activities, plus
        /// the customer. Each map collects the UIDs of every line that references that kind of
        /// record. A lookup runs only when its Value is first read, and the result is reused for
        /// the rest of the mapping call.
        /// </summary>
        private class DependentData
        {
            #region Constructors

            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, QuoteTimeBilling quote)
            {
                GetJobs =
                    new Lazy<IDictionary<Guid, ILookup>>(
                        () =>
                        commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile,
                                                                         quote.Lines.Maybe(
                                                                             a =>
                                                                             a.Where(l => l.Job != null).Select(
                                                                                 l => l.Job.UID).ToArray())));

                GetItems =
                    new Lazy<IDictionary<Guid, IItemLookup>>(
                        () =>
                        commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile,
                                                                          quote.Lines.Maybe(
                                                                              a =>
                                                                              a.Where(l => l.Item != null).Select(
                                                                                  l => l.Item.UID).ToArray())));

                GetActivities =
                    new Lazy<IDictionary<Guid, ILookup>>(
                        () =>
                        commandContext.SurrogateKeyHelper.GetActivitiesKeysMap(apiCompanyFile,
                                                                               quote.Lines.Maybe(
                                                                                   a =>
                                                                                   a.Where(l => l.Activity != null).
                                                                                       Select(l => l.Activity.UID).
                                                                                       ToArray())));

                // The customer is resolved by both UID and display ID and only when the quote
                // names a customer.
                Customer =
                    new Lazy<CardEntity>(
                        () =>
                        quote.Customer.Maybe(c => commandContext.SurrogateKeyHelper.GetCustomer(apiCompanyFile, c.UID, c.DisplayID)));
            }

            #endregion

            #region Public Properties

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetActivities { get; private set; }
            public Lazy<CardEntity> Customer { get; private set; }

            #endregion
        }

        #endregion
    }
}
