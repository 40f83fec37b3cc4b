/*
 * Maps an incoming time-billing sale order and its lines onto the domain sale order aggregate.
 * MapApiEntityToHuxleyAggregate first sets up a tax service and a lazily loaded set of lookups
 * (jobs, items, activities, customer). It then hands off to the base mapper, which calls back into
 * the header and line overrides here. Each transaction line becomes either an activity (time
 * billing) line or an item line. Missing units, hours, rate or total are filled in on the incoming
 * line before its values are copied across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Utilities;
using ActivityRateSource = VALNEVIK.Huxley.API.Entities.TimeBilling.ActivityRateSource;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class OrderTimeBillingRepositoryCommandHelper : OrderRepositoryNonMultiCurrencyCommandHelperBase<OrderTimeBilling, OrderTimeBillingLine>
    {
        #region Private Properties

        /// <summary>
        /// Assigned per mapping call in MapApiEntityToHuxleyAggregate and passed into
        /// CalculateActivityLineAmount for tax-inclusive default rates.
        /// </summary>
        private ITaxServiceLocal _taxService;
        #endregion

        #region Overrides

        /// <summary>
        /// Message the non-multi-currency base uses when an order with this layout is given a
        /// foreign currency.
        /// </summary>
        protected override string ForeignCurrencyNotSupportedErrorMessage
        {
            get { return "A foreign currency is not supported for an order with a time billing layout."; }
        }

        public OrderTimeBillingRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Recreated on every MapApiEntityToHuxleyAggregate call, so one order's lookups are never
        /// reused for the next order.
        /// </summary>
        private DependentData Data { get; set; }

        /// <summary>
        /// Both fields are assigned before delegating to the base mapper, because MapSaleOrderLine
        /// and the line helpers read them. The order type is also forced to time billing, whatever
        /// the caller sent.
        /// </summary>
        public override ISaleOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, OrderTimeBilling apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            apiEntity.OrderType = OrderLayoutType.Timebilling;
            _taxService = apiCompanyFile.CreateService<ITaxServiceLocal>();
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderTimeBilling apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);
            // GetHashCode on an enum returns its underlying numeric value, so the layout is stored
            // as that number.
            huxleyAggregate.Properties["Layout"] = new PropertyObject(LayoutType.TimeBilling.GetHashCode());
            huxleyAggregate.Address = apiEntity.ShipToAddress;
            huxleyAggregate.Comment = apiEntity.Comment;
            // Resolves the shipping method reference to its internal key through the surrogate key
            // helper.
            huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            // The delivery status is translated into the document action the order is meant to
            // trigger.
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();
        }

        /// <summary>
        /// Line amounts are computed here, before the base line mapping runs. A null target line
        /// skips this step but is still passed to the base. Each of the two type checks runs
        /// separately, so the line gets whichever calculation matches its runtime type.
        /// </summary>
        protected override void MapSaleOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, OrderTimeBillingLine apiLine, ISaleOrderLineBase huxleyLine, OrderTimeBilling entity)
        {
            if (huxleyLine != null)
            {
                huxleyLine.Description = apiLine.Description;
                huxleyLine.ChangeCtr = apiLine.RowVersion.ToBytes();
                huxleyLine.Date = apiLine.Date;
                var saleOrderItemLine = huxleyLine as ISaleOrderItemLine;
                if (saleOrderItemLine != null)
                {
                    CalculateItemLineAmount(companyFile, saleOrderItemLine, apiLine);
                }
                var saleOrderTimeBillingLine = huxleyLine as ISaleOrderTimeBillingLine;
                if (saleOrderTimeBillingLine != null)
                {
                    CalculateActivityLineAmount(saleOrderTimeBillingLine, apiLine, new TaxCodeLookup(companyFile), _taxService, entity.IsTaxInclusive);
                }
            }
            base.MapSaleOrderLine(isForeignBusinessEvent, companyFile, apiLine, huxleyLine, entity);

        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// PrepareItemLine runs before the null-item check, so units, rate and total are normalised
        /// even for lines with no item. Item and job UIDs are looked up in the lazy key maps. An
        /// IDictionary indexer throws if a UID is not in the map.
        /// </summary>
        private void CalculateItemLineAmount(ApiCompanyFile apiCompanyFile, ISaleOrderItemLine saleOrderItemLine, OrderTimeBillingLine apiLine)
        {
            PrepareItemLine(apiLine);
            if (apiLine.Item == null)
            {
                return;
            }
            var itemLookup = Data.GetItems.Value[apiLine.Item.UID];
            saleOrderItemLine.ItemId = itemLookup.Id;
            // Item lines always post to the item's income account; there is no account taken from
            // the request.
            saleOrderItemLine.AccountId = ((ItemLookup)itemLookup).IncomeAccountId;
            saleOrderItemLine.JobId = apiLine.Job == null ? (int?)null : Data.GetJobs.Value[apiLine.Job.UID].Id;
            // A location already on the line is kept; otherwise the default comes from whether the
            // item is inventoried.
            saleOrderItemLine.LocationId = saleOrderItemLine.LocationId ?? CommandContext.SurrogateKeyHelper.GetDefaultLocationId(apiCompanyFile, itemLookup.IsInventoried);
            // Any discount on the line is cleared, so the item line is priced only from rate,
            // units and total.
            saleOrderItemLine.PercentDiscount = 0;
            saleOrderItemLine.UnitAmount.Value = apiLine.Rate ?? default(decimal);
            saleOrderItemLine.UnitCount = apiLine.Units ?? default(decimal);
            saleOrderItemLine.TotalAmount.Value = apiLine.Total;
        }

        /// <summary>
        /// Fills in the missing values on the incoming line in place. Null units become 0, and a
        /// null rate then becomes 0. When units are present but the rate is null, the rate comes
        /// from a supplied total; otherwise it is 0. A total that was not supplied is always
        /// recomputed as rate × units.
        /// </summary>
        private void PrepareItemLine(OrderTimeBillingLine apiLine)
        {
            decimal defaultRate = default(decimal);
            if (apiLine.Units == null)
            {
                apiLine.Units = 0;
                if (apiLine.Rate == null)
                {
                    apiLine.Rate = defaultRate;
                }
            }
            else if (apiLine.Rate == null)
            {
                if (apiLine.TotalSupplied && apiLine.Units != default(decimal))
                {
                    // Worked example: total 100 supplied over 3 units gives a rate of 33.333333,
                    // rounded to 6 places. The supplied total is then kept as is.
                    apiLine.Rate = Math.Round(apiLine.Total / apiLine.Units ?? default(decimal), 6, MidpointRounding.AwayFromZero);
                }
                else
                {
                    apiLine.Rate = defaultRate;
                }
            }

            if (!apiLine.TotalSupplied)
            {
                // Worked example: rate 19.99 × 2.5 units = 49.975, which rounds away from zero to
                // 49.98.
                apiLine.Total = Math.Round((apiLine.Rate ?? default(decimal)) * (apiLine.Units ?? default(decimal)), 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// The activity lookup is indexed by the line's activity UID, and PrepareActivityLine runs
        /// before any values are copied. Hours become the unit count. For tax-inclusive orders the
        /// rate goes into the nullable inclusive unit amount; otherwise it goes into the exclusive
        /// unit amount, with 0 used in place of null.
        /// </summary>
        private void CalculateActivityLineAmount(ISaleOrderTimeBillingLine saleOrderTimeBillingLine, OrderTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService, bool isTaxInclusive)
        {
            var activity = (ActivityLookup) Data.GetActivities.Value[apiLine.Activity.UID];
            PrepareActivityLine(apiLine, taxCodeLookup, taxService, activity, isTaxInclusive);
            saleOrderTimeBillingLine.ActivityId = activity.Id;
            saleOrderTimeBillingLine.AccountId = activity.IncomeAccountId;
            saleOrderTimeBillingLine.JobId = apiLine.Job == null ? null : (int?) Data.GetJobs.Value[apiLine.Job.UID].Id;
            saleOrderTimeBillingLine.UnitCount = apiLine.Hours ?? default(decimal);
            saleOrderTimeBillingLine.Amount.Value = apiLine.Total;
            if (isTaxInclusive)
            {
                saleOrderTimeBillingLine.UnitAmountInclusive = apiLine.Rate;
            }
            else
            {
                saleOrderTimeBillingLine.UnitAmount.Value = apiLine.Rate ?? default(decimal);
            }
        }

        /// <summary>
        /// Picks the default rate according to the activity's rate source. It then applies the same
        /// fill-in rules as item lines, using hours in place of units and the tax-adjusted default
        /// rate in place of 0.
        /// </summary>
        private void PrepareActivityLine(OrderTimeBillingLine apiLine, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService, ActivityLookup activity, bool isTaxInclusive)
        {
            decimal defaultRate = default(decimal);
            switch ((ActivityRateSource)activity.RateToUse)
            {
                case ActivityRateSource.Activity:
                    // A null rate on the activity becomes 0.
                    defaultRate = activity.Rate ?? default(decimal);
                    break;
                case ActivityRateSource.None:
                    defaultRate = default(decimal);
                    break;
                case ActivityRateSource.Customer:
                    // Takes the billing rate from the customer's first selling-details record,
                    // with decimal.Zero as the Maybe fallback at both levels.
                    defaultRate = Data.Customer.Value
                                                .CustomerSellingDetailsUsingCustomer
                                                .Maybe(s => s.FirstOrDefault()
                                                .Maybe(a => a.BillingRate, decimal.Zero), decimal.Zero);
                    break;
            }
            if (apiLine.Hours == null)
            {
                apiLine.Hours = 0;
                if (apiLine.Rate == null)
                {
                    apiLine.Rate = CalculateDefaultRate(defaultRate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, taxService);
                }
            }
            else if (apiLine.Rate == null)
            {
                if (apiLine.TotalSupplied && apiLine.Hours != default(decimal))
                {
                    // Worked example: a supplied total of 250 over 4 hours gives a rate of 62.5.
                    // Zero hours fall through to the default rate, so division by zero never
                    // occurs here.
                    apiLine.Rate = Math.Round(apiLine.Total / apiLine.Hours ?? default(decimal), 6, MidpointRounding.AwayFromZero);
                }
                else
                {
                    apiLine.Rate = CalculateDefaultRate(defaultRate, isTaxInclusive, apiLine.TaxCode, taxCodeLookup, taxService);
                }
            }

            if (!apiLine.TotalSupplied)
            {
                apiLine.Total = Math.Round((apiLine.Rate ?? default(decimal)) * (apiLine.Hours ?? default(decimal)), 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Tax-exclusive orders use the base rate unchanged. Inclusive orders add the effective tax
        /// amount of a tax transaction built on today's client date. For example, if that
        /// transaction reports 10 of tax on a base of 100, the rate becomes 110. A missing tax code
        /// link passes a null tax code to the tax service.
        /// </summary>
        private static decimal CalculateDefaultRate(decimal baseRate, bool isTaxInclusive, TaxCodeLink taxCodeLink, TaxCodeLookup taxCodeLookup, ITaxServiceLocal taxService)
        {
            if (!isTaxInclusive)
            {
                return baseRate;
            }

            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            var taxTransaction = taxService.CreateTaxTransaction(taxCode, DateUtility.TodayForClient(), baseRate, true, true);
            return baseRate + taxTransaction.EffectiveTaxAmount.Value;
        }

        /// <summary>
        /// Recomputes tax for one time-billing line of a sale event, addressing the line by its
        /// index in the event's line list. In inclusive mode the current unit amount is treated as
        /// the inclusive price. Tax is set from the line amount, and the exclusive unit amount is
        /// then derived from that price, the unit count and a zero discount. In exclusive mode the
        /// inclusive price is cleared before tax is set.
        /// </summary>
        public static void CalculateAmount(ISaleEvent saleEvent, ISaleEventTimeBillingLine itemLine, bool isTaxInclusive, TaxCodeLink taxCodeLink,
                                           TaxCodeLookup taxCodeLookup, ITaxLocalOnlyService<ISaleEvent> service, ITaxServiceLocal taxService)
        {
            var taxCode = taxCodeLink == null ? null : taxCodeLookup.GetTaxCode(taxCodeLink.UID);
            var lineIndex = saleEvent.Lines.IndexOf(itemLine);

            if (isTaxInclusive)
            {
                itemLine.UnitAmountInclusive = itemLine.UnitAmount.Value;
                service.SetTaxLocally(saleEvent, lineIndex, taxCode, itemLine.Amount.Value, taxCodeLookup.TaxCodes);
                itemLine.UnitAmount.Value = ItemLineHelper.GetExclusiveUnitAmount(taxCode, taxService, itemLine.UnitCount,
                                                                                  decimal.Zero, itemLine.Amount.Value, itemLine.UnitAmountInclusive.GetValueOrDefault());
            }
            else
            {
                itemLine.UnitAmountInclusive = null;
                service.SetTaxLocally(saleEvent, lineIndex, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// On transaction lines, an activity takes precedence over an item when both are present.
        /// Any other line, including a transaction line with neither, gets the base class's new
        /// line.
        /// </summary>
        protected override ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService, OrderTimeBillingLine line)
        {
            if (line.Type == OrderLineType.Transaction)
            {
                if (line.Activity != null)
                {
                    return huxleyAggregateService.GetNewTimeBillingLine();
                }
                if (line.Item != null)
                {
                    return huxleyAggregateService.GetNewItemLine();
                }
            }
            return base.GetNewLine(huxleyAggregateService, line);
        }

        /// <summary>
        /// Appends the results from passing each incoming line to bfa. When the line collection is
        /// null, nothing is appended.
        /// </summary>
        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, OrderTimeBilling apiEntity, ISaleOrder huxleyAggregate)
        {
            return base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                    .Concat(apiEntity.Lines.Maybe(t => t.SelectMany(bfa), Enumerable.Empty<ValidationResult>()));
        }

        #endregion

        #region DependentData

        /// <summary>
        /// Holds lazily built lookup maps so that each is fetched at most once per order and only
        /// when a line needs it. Each map is requested only for the UIDs that the order's lines
        /// reference.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, OrderTimeBilling order)
            {
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, order.Lines.Maybe(
                        a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));
                GetItems = new Lazy<IDictionary<Guid, IItemLookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile, order.Lines.Maybe(
                        a => a.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray())));
                GetActivities = new Lazy<IDictionary<Guid, ILookup>>(() =>
                    commandContext.SurrogateKeyHelper.GetActivitiesKeysMap(apiCompanyFile, order.Lines.Maybe(
                        a => a.Where(l => l.Activity != null).Select(l => l.Activity.UID).ToArray())));
                // Resolves the customer card by UID and display ID. The Maybe fallback is null
                // when the order has no customer.
                Customer = new Lazy<CardEntity>(() => order.Customer.Maybe(
                    c => commandContext.SurrogateKeyHelper.GetCustomer(apiCompanyFile, c.UID, c.DisplayID), null));
            }

            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }
            public Lazy<IDictionary<Guid, ILookup>> GetActivities { get; private set; }
            public Lazy<CardEntity> Customer { get; private set; }
        }

        #endregion
    }
}
