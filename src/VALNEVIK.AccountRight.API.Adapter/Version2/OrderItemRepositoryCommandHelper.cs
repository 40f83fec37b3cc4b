/*
 * Maps an item-layout sale order from the API contract onto a Huxley sale order aggregate,
 * building on a multi-currency order helper base. MapApiEntityToHuxleyAggregate has to run first:
 * it forces the item order type, creates the tax service and builds a fresh DependentData, then
 * hands off to the base mapping. The line-mapping, tax and validation overrides below read Data
 * and _taxService, so they fail if reached before that call. Line amounts go to foreign or local
 * fields depending on whether the business event is foreign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class OrderItemRepositoryCommandHelper :
        OrderRepositoryMultiCurrencyCommandHelperBase<Contracts.OrderItem, Contracts.OrderItemLine>
    {
        /// <summary>
        /// Per-mapping cache of lookups keyed by API UID. Each Lazy gathers the UIDs that the
        /// order's lines reference and resolves them in one batch call on its first Value, so a
        /// lookup the mapping never touches costs nothing.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext,
               ApiCompanyFile apiCompanyFile, Contracts.OrderItem order)
            {
                // Only lines with a Job contribute UIDs, so the map holds exactly the jobs the
                // order refers to.
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));
                GetItems = new Lazy<IDictionary<Guid, IItemLookup>>(() => commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray())));
                GetLocations = new Lazy<IDictionary<Guid, ILocationLookup>>(() => commandContext.SurrogateKeyHelper.GetLocationKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Location != null).Select(l => l.Location.UID).ToArray())));
                // Read only when an existing inventoried line has no location, to decide whether a
                // default may be filled in.
                HasMultipleLocations = new Lazy<bool>(() => commandContext.SurrogateKeyHelper.HasMultipleLocations(apiCompanyFile));
            }
            public Lazy<IDictionary<Guid, Common.ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }
            public Lazy<IDictionary<Guid, ILocationLookup>> GetLocations { get; private set; }
            public Lazy<bool> HasMultipleLocations { get; private set; }
        }

        public OrderItemRepositoryCommandHelper(Core.Utilities.Extensions.IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper) : base(requestLogWriter, commandContext, multiCurrencyHelper)
        {
        }

        private ITaxServiceLocal _taxService;
        /// <summary>
        /// Replaced on every MapApiEntityToHuxleyAggregate call, so it always describes the order
        /// currently being mapped.
        /// </summary>
        private DependentData Data
        {
            get;
            set;
        }

        public override ISaleOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, Contracts.OrderItem apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            // Overwrites whatever order type the caller sent before the base mapping sees the
            // entity.
            apiEntity.OrderType = Contracts.OrderLayoutType.Item;
            _taxService = apiCompanyFile.CreateService<ITaxServiceLocal>();
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);

            return base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, Contracts.OrderItem apiEntity, ISaleOrder huxleyAggregate, params object[] args)
        {
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);
            // The layout is stored as the integer value of LayoutType.Item.
            huxleyAggregate.Properties["Layout"] = new Huxley.API.Core.PropertyObject((int)LayoutType.Item);
            huxleyAggregate.Address = apiEntity.ShipToAddress;
            huxleyAggregate.DocumentActionIntended = apiEntity.DeliveryStatus.MapToDocumentAction();
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
        }

        protected override void MapSaleOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, Contracts.OrderItemLine line, ISaleOrderLineBase huxleyLine, Contracts.OrderItem entity)
        {
            base.MapSaleOrderLine(isForeignBusinessEvent, companyFile, line, huxleyLine, entity);
            (huxleyLine as ISaleOrderItemLine).MapIfNotNull(x =>
            {
                x.Description = line.Description;
                x.ChangeCtr = line.RowVersion.ToBytes();
                // Requires the line to carry an Item whose UID is in the batch map built from the
                // order's lines.
                x.ItemId = Data.GetItems.Value[line.Item.UID].Id;
                // The income account comes from the concrete ItemLookup, so the item lookup must
                // be that type for the cast to succeed.
                x.AccountId = ((ItemLookup)Data.GetItems.Value[line.Item.UID]).IncomeAccountId;
                x.JobId = line.Job.Maybe(j => (int?)Data.GetJobs.Value[j.UID].Id);
                x.PercentDiscount = line.DiscountPercent;
                x.UnitCount = line.ShipQuantity;
                // Non-inventoried items never keep a location. An explicit location on an
                // inventoried item is resolved through the batch map. Otherwise x keeps the
                // location it already had.
                var isItemInventoried = Data.GetItems.Value[line.Item.UID].IsInventoried;
                if (!isItemInventoried)
                {
                    x.LocationId = null;
                }
                else if(line != null && line.Location?.UID != null)
                {
                    x.LocationId = Data.GetLocations.Value[line.Location.UID].Id;
                }

                // Fallback when an inventoried line still has no location. A new line, or any line
                // in a single-location file, takes the item's default sale location, and failing
                // that the company default. An existing line in a multi-location file stays
                // without one. For example, an edited line with no location in a file with three
                // locations gets no location.
                if (!x.LocationId.HasValue && isItemInventoried) 
                {
                    if (x.IsNew || !Data.HasMultipleLocations.Value)
                    {
                        var locationId = ((ItemLookup)Data.GetItems.Value[line.Item.UID]).DefaultSaleLocationId;
                        if (locationId.HasValue)
                        {
                            x.LocationId = locationId;
                        }
                        else
                        {
                            // IsInventoried is always true here, because this branch is only
                            // reached for inventoried items.
                            x.LocationId = CommandContext.SurrogateKeyHelper.GetDefaultLocationId(companyFile, Data.GetItems.Value[line.Item.UID].IsInventoried);
                        }
                    }
                }

                // Foreign events write the foreign unit price and total. Local events set Value on
                // the existing local amount objects.
                if (isForeignBusinessEvent)
                {
                    x.UnitAmountForeign = line.UnitPriceForeign;
                    x.AmountForeign = line.TotalForeign;
                }
                else
                {
                    x.UnitAmount.Value = line.UnitPrice;
                    x.Amount.Value = line.Total;
                }

            });
        }

        protected override ISaleOrderLineBase GetNewLine(ISaleOrderService huxleyAggregateService,Contracts.OrderItemLine line)
        {
            // Item-type lines get an item line from the service. Every other line type falls back
            // to the base line.
            if (line.Type == Contracts.OrderLineType.Item)
            {
                return huxleyAggregateService.GetNewItemLine();
            }
            return base.GetNewLine(huxleyAggregateService, line);
        }
        protected override void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, Contracts.OrderItemLine orderLine, ISaleOrder huxleyAggregate, ISaleOrderFinancialLine financialLine, bool isTaxInclusive, ISaleOrderServiceLocalTax taxServiceLocal)
        {
            // The financial line is cast to ISaleOrderItemLine for both paths. Only the FX and
            // local calculation routines differ.
            if (isForeignBusinessEvent)
            {
                ItemLineHelper.CalculateFXAmount(new Version2.Helpers.CalculateItemModel.CalculateSaleOrderItemLineModel(huxleyAggregate, (ISaleOrderItemLine)financialLine, orderLine),isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
            }
            else
            {
                ItemLineHelper.CalculateAmount(new Version2.Helpers.CalculateItemModel.CalculateSaleOrderItemLineModel(huxleyAggregate, (ISaleOrderItemLine)financialLine, orderLine), isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
            }
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, Contracts.OrderItem apiEntity, ISaleOrder huxleyAggregate)
        {
            // Adds a check for every line to the base results, passing its zero-based index along
            // with its resolved job, location and item lookups, the order's shipping method id,
            // its type and ship quantity. An empty sequence is the fallback when there are no
            // lines.
            var result = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate)
                .Concat(apiEntity.Lines.Maybe(t => t.SelectMany((l, i) => Validate(huxleyAggregate, i, l.Job.Maybe(j => Data.GetJobs.Value[j.UID]), l.Location.Maybe(j => Data.GetLocations.Value[j.UID]), l.Item.Maybe(j => Data.GetItems.Value[j.UID]), apiEntity.ShippingMethod.Maybe(j => CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, j), () => (int?)null), l.Type, Huxley.API.Core.Digit2Boolean.False, l.ShipQuantity)), Enumerable.Empty<ValidationResult>()));

            // Foreign unit prices are checked only for foreign events that actually have lines.
            if (isForeignBusinessEvent && apiEntity.Lines != null)
            {
                result = result.Concat(ValidateUnitPriceForeign(apiEntity.Lines));
            }

            return result;
        }

        private IEnumerable<ValidationResult> ValidateUnitPriceForeign(IEnumerable<Contracts.OrderItemLine> lines)
        {
            // Each line's zero-based position is passed so that a result can point to the
            // offending line.
            return lines.SelectMany((l, i) => ValidateUnitPriceForeign(i, l.UnitPriceForeign));
        }
    }
}
