/*
 * Maps time billing invoice API requests onto sale event aggregates and validates them. MapLines
 * drives the work: it pairs API lines with new or existing sale lines, resolves item, activity and
 * job keys, and rejects the request if any key is missing. It then rebuilds the aggregate's line
 * list and, for each line, fills in a missing rate, quantity or total before running the local tax
 * calculation. GetSurrogateKeys stores the resolved lookups in fields that the per-line methods
 * read later, so it must run before them. Requests for a foreign currency get a validation error
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.TimeBilling;

using VALNEVIK.Huxley.API.Services.Accounting;

using VALNEVIK.AccountRight.API.Adapter.Common;

using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class InvoiceTimeBillingRepositoryCommandHelper : InvoiceRepositoryCommandHelperBase<InvoiceTimeBilling, InvoiceTimeBillingLine>
    {
        /// <summary>
        /// Used as the numeric error code, cast to ValidationErrorCodes to get the message text,
        /// and turned into a string for the code field of both foreign currency errors.
        /// </summary>
        private const int ForeignCurrencyNotSupportedErrorCode = 70021;

        /// <summary>
        /// Maps item UID to its lookup. GetSurrogateKeys fills it and CalculateItemLineAmount reads
        /// it by direct indexing, so GetSurrogateKeys must have run first.
        /// </summary>
        private IDictionary<Guid, IItemLookup> _itemsMap;
        /// <summary>
        /// Maps activity UID to its lookup. GetSurrogateKeys fills it, and
        /// CalculateActivityLineAmount reads it by direct indexing and casts each entry to
        /// ActivityLookup.
        /// </summary>
        private IDictionary<Guid, ILookup> _activitiesMap;
        /// <summary>
        /// Lookups grouped by entity kind and then by UID. The "Job" group gives the job ids for
        /// both line kinds.
        /// </summary>
        private IDictionary<string, IDictionary<Guid, ILookup>> _surrogateKeys;

        public InvoiceTimeBillingRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }
        
        protected override InvoiceLayoutType InvoiceType
        {
            get { return InvoiceLayoutType.TimeBilling; }
        }

        /// <summary>
        /// Keeps any base results, treating null as none, and then always adds the foreign currency
        /// error. Any invoice that reaches this check fails.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceSupport(InvoiceTimeBilling apiEntity, ApiCompanyFile apiCompanyFile)
        {
            var result = new List<ValidationResult>(base.ValidateForeignInvoiceSupport(apiEntity, apiCompanyFile) ?? Enumerable.Empty<ValidationResult>());

            // Status "400" and the code's string form go into the error along with its message.
            result.Add(new ValidationResult(Error.CreateError(ForeignCurrencyNotSupportedErrorCode, null, ((ValidationErrorCodes)ForeignCurrencyNotSupportedErrorCode).ToMessage(null), "A foreign currency is not supported for time billing invoices", default(Severity), ForeignCurrencyNotSupportedErrorCode.ToString(), "400")));

            return result;
        }

        /// <summary>
        /// Update requests get no extra line-level checks for time billing.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(IEnumerable<InvoiceTimeBillingLine> lines)
        {
            return Enumerable.Empty<ValidationResult>();
        }

        protected override IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<InvoiceTimeBillingLine> lines)
        {
            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Runs the base mapping first so that result.CardId is set before the address is chosen.
        /// </summary>
        public override ISaleEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, InvoiceTimeBilling apiEntity, ISaleEvent huxleyAggregate, params object[] args)
        {
            var result = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);            
            // A null or empty ShipToAddress falls back to the card's default shipping address.
            // When CardId is null, GetValueOrDefault passes 0.
            result.Address = string.IsNullOrEmpty(apiEntity.ShipToAddress) 
                                 ? CommandContext.SurrogateKeyHelper.GetDefaultShippingAddress(apiCompanyFile, result.CardId.GetValueOrDefault()) 
                                 : apiEntity.ShipToAddress;

            return result;
        }

        protected override IEnumerable<ValidationResult> ValidateForeignPostRequest(InvoiceTimeBilling apiEntity)
        {
            // Post requests in a foreign currency always get this single error, whatever the
            // entity holds.
            var vr1 = new ValidationResult(Error.CreateError(ForeignCurrencyNotSupportedErrorCode, null, ((ValidationErrorCodes)ForeignCurrencyNotSupportedErrorCode).ToMessage(null), "A foreign currency is not supported for time billing invoices", default(Severity), ForeignCurrencyNotSupportedErrorCode.ToString(), "400"));
            
            return new[] { vr1 };
        }

        /// <summary>
        /// Returns no line errors, because the header check above has already rejected the request.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<InvoiceTimeBillingLine> invoiceLines)
        {
            return new List<ValidationResult>();
        }

        protected override void MapLines(ApiCompanyFile companyFile, ISaleEvent huxleyAggregate, InvoiceWithLines<InvoiceTimeBillingLine> apiEntity)
        {
            // Pairs each API line with its sale event line, which is either existing or built by
            // BuildNewLine.
            var linesMap = PrepareForMapLines(companyFile, apiEntity, companyFile.CreateService<ISaleEventServiceLocalTax>(), huxleyAggregate);

            // Must run before the existence check and the loop, because it fills the item and
            // activity maps that the line calculators index into.
            _surrogateKeys = GetSurrogateKeys(companyFile, linesMap);

            var validateSurrogateKeysExistence = ValidateSurrogateKeysExistence(_surrogateKeys, linesMap.Select(x=>x.Item1)).ToArray();

            // All key errors are thrown together before the aggregate's lines are touched, so a
            // rejected request leaves them as they were.
            if (validateSurrogateKeysExistence.Any())
            {
                throw new ValidationException(validateSurrogateKeysExistence);
            }

            // These services and the tax code lookup are shared by every line calculation in the
            // loop below.
            var service = companyFile.CreateService<ISaleEventServiceLocalTax>();
            var taxService = companyFile.CreateService<ITaxServiceLocal>();
            var taxCodeLookup = new TaxCodeLookup(companyFile);

            // Lines are cleared and added again in API order. Each line is added before its tax is
            // calculated, so the IndexOf call in CalculateAmount can find it.
            huxleyAggregate.Lines.Clear();

            foreach (var oo in linesMap)
            {                
                var apiLine = oo.Item1;
                var saleEventItemLine = oo.Item2;
                
                saleEventItemLine.Description = apiLine.Description;

                huxleyAggregate.Lines.Add(saleEventItemLine);

                // Freight lines take their amount straight from the API total, and tax is then
                // calculated on that amount.
                var freightLine = saleEventItemLine as ISaleEventFreightLine;

                if (freightLine != null)
                {
                    freightLine.Amount.Value = apiLine.Total;

                    CalculateTaxAmount(companyFile, oo, huxleyAggregate, freightLine, apiEntity.IsTaxInclusive, taxCodeLookup, service);
                }

                // Only standard lines get a date, a change counter and a rate or amount
                // calculation.
                if (apiLine.Type == InvoiceLineType.Standard)
                {
                    if (!(saleEventItemLine is ISaleEventFreightLine))
                    {
                        // Freight lines keep their own change counter. Other lines take the API
                        // row version as bytes.
                        saleEventItemLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                    }

                    saleEventItemLine.Date = apiLine.Date;

                    // A line is handled by whichever of these two casts succeeds, as an item line
                    // or as a time billing line.
                    var itemLine = saleEventItemLine as ISaleEventItemLine;
                    if (itemLine != null)
                    {
                        CalculateItemLineAmount(companyFile, huxleyAggregate, itemLine, apiEntity, apiLine, taxCodeLookup, service, taxService);
                    }

                    var activityLine = saleEventItemLine as ISaleEventTimeBillingLine;
                    if (activityLine != null)
                    {
                        CalculateActivityLineAmount(companyFile, huxleyAggregate, activityLine, apiEntity, apiLine, taxCodeLookup, service, taxService);
                    }
                }
            }
        }
        
        /// <summary>
        /// Fills any missing rate, units or total on the API line first, then copies them onto the
        /// sale line and lets CalculateAmount work out tax and the final amounts.
        /// </summary>
        private void CalculateItemLineAmount(ApiCompanyFile apiCompanyFile, ISaleEvent saleEvent, ISaleEventItemLine saleEventItemLine, InvoiceWithLines<InvoiceTimeBillingLine> invoice, InvoiceTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ISaleEventServiceLocalTax service, ITaxServiceLocal taxService)
        {            
            var item = _itemsMap[apiLine.Item.UID];
            var isTaxInclusive = invoice.IsTaxInclusive;

            PrepareItemLine(apiLine, taxCodeLookup, taxService, null, isTaxInclusive);

            saleEventItemLine.ItemId = item.Id;
            // The lookup is cast to ItemLookup to reach the income account.
            saleEventItemLine.AccountId = ((ItemLookup)item).IncomeAccountId;
            saleEventItemLine.JobId = apiLine.Job == null ? (int?)null : _surrogateKeys[ "Job" ][apiLine.Job.UID].Id;
            // A location already on the line is kept. Otherwise the default location is used,
            // chosen by whether the item is inventoried.
            saleEventItemLine.LocationId = saleEventItemLine.LocationId ?? CommandContext.SurrogateKeyHelper.GetDefaultLocationId(apiCompanyFile, item.IsInventoried);
            // Discount is forced to 0, so the unit amount times the count matches the total.
            saleEventItemLine.PercentDiscount = 0;
            saleEventItemLine.UnitAmount.Value = apiLine.Rate.GetValueOrDefault();
            saleEventItemLine.UnitCount = apiLine.Units.GetValueOrDefault();
            saleEventItemLine.TotalAmount.Value = apiLine.Total;
            
            CalculateAmount(saleEvent, saleEventItemLine, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, service, taxService);
        }

        /// <summary>
        /// Changes the API line in place. Missing Units become 0. A missing Rate is derived from
        /// the total when possible, otherwise it is 0. A missing total is computed from rate and
        /// units.
        /// </summary>
        private void PrepareItemLine(InvoiceTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService, ActivityLookup activity, bool isTaxInclusive)
        {
            decimal rate = 0;


            if (apiLine.Units != null)
            {
                if (apiLine.Rate == null)
                {
                    // For example, a supplied total of 100 with 3 units gives a rate of 33.333333,
                    // rounded to 6 places. Zero units skip the division and give a rate of 0.
                    if (apiLine.TotalSupplied && apiLine.Units != 0)
                    {
                        apiLine.Rate = Math.Round(apiLine.Total / apiLine.Units.GetValueOrDefault(), 6, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        apiLine.Rate = rate;
                    }
                }
            }
            else
            {
                apiLine.Units = 0.0M;
                if (apiLine.Rate == null)
                {
                    apiLine.Rate = rate;
                }
            }
            
            // Rounds away from zero to 2 places. For example, rate 1.125 with 1 unit gives 1.13,
            // where banker's rounding would give 1.12.
            if (!apiLine.TotalSupplied)
            {
                apiLine.Total = Math.Round(apiLine.Rate.GetValueOrDefault() * apiLine.Units.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero);
            }
        }

        public static void CalculateAmount(ISaleEvent saleEvent, ISaleEventItemLine itemLine, bool isTaxInclusive, TaxCodeLink taxCodeLink, TaxCodeLookup taxCodeLookup, ITaxLocalOnlyService<ISaleEvent> service, ITaxServiceLocal taxService)
        {
            // A null link passes a null tax code to the tax service.
            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            // The line must already be in saleEvent.Lines. MapLines adds it before calling this
            // method.
            var index = saleEvent.Lines.IndexOf(itemLine);

            // SetTaxLocally doesn't have an overload where we can both specify the unit of calculation (exclusive or inclusive) as well as whether total should be recalculated (UnitCount).  The order below makes sure that UnitAmount is always considered the basis of calculation, and same time TotalAmount is recalculated, but UnitCount is left alone.
            if (isTaxInclusive)
            {
                // On inclusive invoices the entered rate is taken as tax-inclusive. It is stored
                // here, and the exclusive unit amount is worked back from it after tax is set.
                itemLine.UnitAmountInclusive = itemLine.UnitAmount.Value;

                service.SetTaxLocally(saleEvent, index, taxCode, itemLine.TotalAmount.Value, taxCodeLookup.TaxCodes);
                itemLine.UnitAmount.Value = ItemLineHelper.GetExclusiveUnitAmount(taxCode, taxService, itemLine.UnitCount, itemLine.PercentDiscount, itemLine.TotalAmount.Value, itemLine.UnitAmountInclusive.GetValueOrDefault());
            }
            else
            {
                // Clearing the inclusive amount makes the exclusive UnitAmount the only basis for
                // the calculation.
                itemLine.UnitAmountInclusive = null;

                service.SetTaxLocally(saleEvent, index, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Works like CalculateItemLineAmount, but Hours is the unit count, the total goes to
        /// Amount, and no discount or location is set.
        /// </summary>
        private void CalculateActivityLineAmount(ApiCompanyFile apiCompanyFile, ISaleEvent saleEvent, ISaleEventTimeBillingLine saleEventItemLine, InvoiceWithLines<InvoiceTimeBillingLine> invoice, InvoiceTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ISaleEventServiceLocalTax service, ITaxServiceLocal taxService)
        {
            // Cast to ActivityLookup to reach the rate source, rate and income account.
            var activity = (ActivityLookup)_activitiesMap[apiLine.Activity.UID];
            var isTaxInclusive = invoice.IsTaxInclusive;

            PrepareActivityLine(apiLine, taxCodeLookup, taxService, activity, isTaxInclusive);

            saleEventItemLine.ActivityId = activity.Id;
            saleEventItemLine.AccountId = activity.IncomeAccountId;
            saleEventItemLine.JobId = apiLine.Job == null ? (int?)null : _surrogateKeys[ "Job" ][apiLine.Job.UID].Id;
            saleEventItemLine.UnitAmount.Value = apiLine.Rate.GetValueOrDefault();
            saleEventItemLine.UnitCount = apiLine.Hours.GetValueOrDefault();
            saleEventItemLine.Amount.Value = apiLine.Total;

            CalculateAmount(saleEvent, saleEventItemLine, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, service, taxService);
        }

        /// <summary>
        /// Picks a base rate from the activity's rate source. It then fills missing Hours, Rate and
        /// Total the same way PrepareItemLine does, except that a missing rate falls back to the
        /// base rate adjusted for tax.
        /// </summary>
        private void PrepareActivityLine(InvoiceTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService, ActivityLookup activity, bool isTaxInclusive)
        {
            var rate = 0M;

            switch ((ActivityRateSource)activity.RateToUse)
            {
                case ActivityRateSource.OcsRate:
                    rate = activity.Rate.GetValueOrDefault();
                    break;
                case ActivityRateSource.NoRate:
                    rate = 0M;
                    break;
                case ActivityRateSource.CustomerRate:
                    // Uses the billing rate of the first customer selling detail, with 0 given as
                    // the fallback at each Maybe step. Any rate source value not listed leaves the
                    // rate at 0.
                    rate = Data.Customer.Value.CustomerSellingDetailsUsingCustomer.Maybe(s => s.FirstOrDefault().Maybe(a => a.BillingRate,0),0);
                    break;
            }


            if (apiLine.Hours != null)
            {
                if (apiLine.Rate == null)
                {
                    if (apiLine.TotalSupplied && apiLine.Hours != 0)
                    {
                        // For example, a supplied total of 50 over 4 hours gives a rate of 12.5.
                        apiLine.Rate = Math.Round(apiLine.Total / apiLine.Hours.GetValueOrDefault(), 6, MidpointRounding.AwayFromZero);   
                    }
                    else
                    {
                        apiLine.Rate = CalculateDefaultRate(rate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, taxService);
                    }
                }
            }
            else
            {
                apiLine.Hours = 0.0M;
                if (apiLine.Rate == null)
                {
                    apiLine.Rate = CalculateDefaultRate(rate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, taxService);
                }
            }

            // The total is computed only when the caller did not supply one, so a supplied total
            // always wins over rate times hours.
            if (!apiLine.TotalSupplied)
            {
                apiLine.Total = Math.Round(apiLine.Rate.GetValueOrDefault() * apiLine.Hours.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Exclusive invoices use the base rate unchanged. Inclusive invoices add the tax that the
        /// tax service calculates for the client's current date. For example, an effective tax of
        /// 10 on a base of 100 gives a rate of 110.
        /// </summary>
        private static decimal CalculateDefaultRate(decimal baseRate, bool isTaxInclusive, TaxCodeLink taxCodeLink, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService)
        {
            if (isTaxInclusive == false)
            {
                return baseRate;
            }

            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            var taxTransaction = taxService.CreateTaxTransaction(taxCode, DateUtility.TodayForClient(), baseRate, true, true, null);
            return baseRate + taxTransaction.EffectiveTaxAmount.Value; 
        }

        /// <summary>
        /// Time billing counterpart of the item overload. It totals through Amount and passes a
        /// discount of 0 when working back the exclusive unit amount.
        /// </summary>
        public static void CalculateAmount(ISaleEvent saleEvent, ISaleEventTimeBillingLine itemLine, bool isTaxInclusive, TaxCodeLink taxCodeLink, TaxCodeLookup taxCodeLookup, ITaxLocalOnlyService<ISaleEvent> service, ITaxServiceLocal taxService)
        {
            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            var index = saleEvent.Lines.IndexOf(itemLine);
            
            // SetTaxLocally doesn't have an overload where we can specify the unit of totaling (exclusive or inclusive).  The order below makes sure that UnitAmount is always considered the basis of calculation.
            if (isTaxInclusive)
            {
                itemLine.UnitAmountInclusive = itemLine.UnitAmount.Value;

                service.SetTaxLocally(saleEvent, index, taxCode, itemLine.Amount.Value, taxCodeLookup.TaxCodes);
                itemLine.UnitAmount.Value = ItemLineHelper.GetExclusiveUnitAmount(taxCode, taxService, itemLine.UnitCount, 0, itemLine.Amount.Value, itemLine.UnitAmountInclusive.GetValueOrDefault());
            }
            else
            {
                itemLine.UnitAmountInclusive = null;

                service.SetTaxLocally(saleEvent, index, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Keeps any line the base builds. Otherwise an activity reference wins over an item
        /// reference, and a line with neither stays null.
        /// </summary>
        protected override ISaleEventLineBase BuildNewLine(InvoiceTimeBillingLine apiLine, ISaleEventService huxleyAggregateService)
        {
            var result = base.BuildNewLine(apiLine, huxleyAggregateService);

            if (result == null)
            {
                if (apiLine.Activity != null)
                {
                    result = huxleyAggregateService.GetNewTimeBillingLine();
                }
                else if (apiLine.Item != null)
                {
                    result = huxleyAggregateService.GetNewItemLine();
                }
            }

            return result;
        }

        protected override IDictionary<string, IDictionary<Guid, ILookup>> GetSurrogateKeys(ApiCompanyFile companyFile, Tuple<InvoiceTimeBillingLine, ISaleEventLineBase>[] linesMap)
        {
            // Stores the base lookups, then adds item and activity maps that cover only the lines
            // that reference them. The per-line calculators read all three fields later.
            _surrogateKeys = base.GetSurrogateKeys(companyFile, linesMap);
            _itemsMap = CommandContext.SurrogateKeyHelper.GetItemsKeysMap(companyFile, linesMap.Where(t => t.Item1.Item != null).Select(t => t.Item1.Item.UID).ToArray());
            _activitiesMap = CommandContext.SurrogateKeyHelper.GetActivitiesKeysMap(companyFile, linesMap.Where(t => t.Item1.Activity != null).Select(t => t.Item1.Activity.UID).ToArray());

            return _surrogateKeys;
        }

        protected override IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys, IEnumerable<InvoiceTimeBillingLine> linesMap)
        {
            // Base results and per-line results are combined so that the caller sees every failing
            // line at once.
            var baseItems = base.ValidateSurrogateKeysExistence(surrogateKeys, linesMap);

            var baseLines = Enumerable.Empty<ValidationResult>();

            // full validation isn't done at the core adapter so that error responses contain all detail records, not just the first error
            baseLines = baseLines.Concat(linesMap.SelectMany<InvoiceTimeBillingLine, ValidationResult>(ValidateLineSurrogateKeys));

            // ToList evaluates the queries once, so the Any and ToArray calls in MapLines do not
            // run the validation again.
            return baseItems.Concat(baseLines).ToList();
        }
    }
}
