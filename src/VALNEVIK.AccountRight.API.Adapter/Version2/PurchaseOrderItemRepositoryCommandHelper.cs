/*
 * Maps an API item-layout purchase order onto a Huxley purchase-order aggregate, adding item-line
 * mapping, tax calculation and validation on top of the multi-currency base helper.
 * MapApiEntityToHuxleyAggregate first creates the company file's local tax service and a per-order
 * DependentData of lazily loaded key maps, then runs the base mapping and fills the header fields.
 * The line, tax and validation overrides read that shared state without checking it for null, so
 * it must be set up before they run. Line mapping turns item, job and location UIDs into Huxley
 * ids through the lazy maps, computes foreign totals or copies local amounts, and chooses a
 * receive location for inventoried items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.OrderQuote;
using ILocationLookup = VALNEVIK.AccountRight.API.Adapter.Common.ILocationLookup;
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PurchaseOrderItemRepositoryCommandHelper :
      PurchaseOrderRepositoryMultiCurrencyCommandHelperBase<PurchaseOrderItem, PurchaseOrderItemLine>
    {
        #region -- Fields --
        /// <summary>
        /// Set on each MapApiEntityToHuxleyAggregate call and later passed to ItemLineHelper by
        /// CalculateTaxOnLine.
        /// </summary>
        private ITaxServiceLocal _taxService;
        #endregion



        #region -- Constructors --
        public PurchaseOrderItemRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper)
          : base(requestLogWriter, commandContext, multiCurrencyHelper)
        { }
        #endregion



        #region -- Properties --
        /// <summary>
        /// Replaced on each MapApiEntityToHuxleyAggregate call, so its cached key maps hold data
        /// for one order only.
        /// </summary>
        private DependentData Data { get; set; }
        #endregion



        #region -- Overridden Members --
        public override IPurchaseOrder MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, PurchaseOrderItem apiEntity, IPurchaseOrder huxleyAggregate, params object[] args)
        {
            var invoice = apiEntity as PurchaseOrder;
            // Marks the API entity as an item-layout order before the base mapping reads it.
            invoice.OrderType = OrderLayoutType.Item;
            _taxService = apiCompanyFile.CreateService<ITaxServiceLocal>();
            // The tax service and lookup data are created before the base mapping runs, so they
            // are ready for the overrides below, which read them directly.
            Data = new DependentData(CommandContext, apiCompanyFile, apiEntity);
            base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            // Stores the Item layout as the enum's hash code, which for an enum is its underlying
            // integer value.
            huxleyAggregate.Properties["Layout"] = new VALNEVIK.Huxley.API.Core.PropertyObject(VALNEVIK.Huxley.API.Enums.LayoutType.Item.GetHashCode());
            // The document action comes from the API delivery status.
            huxleyAggregate.DocumentActionIntended = Extensions.MapToDocumentAction(apiEntity.OrderDeliveryStatus);
            huxleyAggregate.Comment = apiEntity.Comment;
            huxleyAggregate.PromisedDate = apiEntity.PromisedDate;
            huxleyAggregate.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
            return huxleyAggregate;
        }

        protected override void MapPurchaseOrderLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, PurchaseOrderItemLine line, IPurchaseOrderLineBase huxLine, PurchaseOrderItem entity)
        {
            base.MapPurchaseOrderLine(isForeignBusinessEvent, companyFile, line, huxLine, entity);

            var huxleyLine = huxLine as IPurchaseOrderItemLine;
            if (huxleyLine == null)
            {
                return;
            }
            huxleyLine.Description = line.Description;
            // Turns the API row version into the byte change counter the Huxley line carries.
            huxleyLine.ChangeCtr = line.RowVersion.ToBytes();
            // Indexing the item map by the line's item UID requires that UID to be among those
            // gathered from the order's lines when the map was built.
            huxleyLine.ItemId = Data.GetItems.Value[line.Item.UID].Id;
            // The item lookup is cast to ItemLookup to reach its purchase account, which becomes
            // the line's account.
            huxleyLine.AccountId = (Data.GetItems.Value[line.Item.UID] as ItemLookup).PurchaseAccountId;
            // The job id is resolved through Maybe, which projects the job link to the Id in the
            // job map.
            huxleyLine.JobId = line.Job.Maybe<JobLink, int?>(j => Data.GetJobs.Value[j.UID].Id);
            huxleyLine.PercentDiscount = line.DiscountPercent;
            huxleyLine.UnitCount = line.BillQuantity;
            if (isForeignBusinessEvent)
            {
                huxleyLine.UnitAmountForeign = line.UnitPriceForeign;
                var itemDiscount = (100 - huxleyLine.PercentDiscount) / 100;
                // The foreign total is recomputed from count, unit price and discount rather than
                // taken from the request. For example, 3 units at 19.99 with a 10 percent discount
                // give 59.97 times 0.9, which is 53.973 and rounds to 53.97. Midpoints round away
                // from zero, so 2.345 becomes 2.35.
                huxleyLine.TotalAmountForeign = Math.Round(huxleyLine.UnitCount * huxleyLine.UnitAmountForeign.Value * itemDiscount, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // For local orders, the total and unit price are copied as sent, without
                // recalculation.
                huxleyLine.Amount.Value = line.Total;
                huxleyLine.UnitAmount.Value = line.UnitPrice;
            }

            var lineItem = (ItemLookup)Data.GetItems.Value[line.Item.UID];
            if (!lineItem.IsInventoried)
            {
                // Only inventoried items keep a location. Any other item has its location cleared.
                huxleyLine.LocationId = null;
            }
            else
            {
                var locationUid = line?.Location?.UID;
                if (locationUid.HasValue)
                {
                    // Location is set only when the request names one. Otherwise an existing line
                    // keeps the location it already had.
                    huxleyLine.LocationId = Data.GetLocations.Value[line.Location.UID].Id;
                }
            }
            // Still null here means an inventoried item with no requested location and no stored
            // location, or any non-inventoried item.
            if (huxleyLine.LocationId == null)
            {
                if (lineItem.IsInventoried)
                {
                    // this should only not exist if its a new line, we assume that the customer wants to use the item default location.
                    if (huxLine.IsNew || !Data.HasMultipleLocations.Value)
                    {
                        // The item's default receive location wins. If it has none, the company
                        // file's default location is used. An existing line in a file with several
                        // locations is left without a location.
                        huxleyLine.LocationId = lineItem.DefaultReceiveLocationId != null ? lineItem.DefaultReceiveLocationId : CommandContext.SurrogateKeyHelper.GetDefaultLocationId(companyFile, lineItem.IsInventoried);
                    }
                }
            }
        }

        protected override IPurchaseOrderLineBase GetNewLine(IPurchaseOrderService huxleyAggregateService, OrderLineType lineType)
        {
            // Item lines come from the service's item-line factory. All other line types go to the
            // base class.
            if (lineType == OrderLineType.Item)
            {
                return huxleyAggregateService.GetNewItemLine();
            }

            return base.GetNewLine(huxleyAggregateService, lineType);
        }

        protected override void CalculateTaxOnLine(
          bool isForeignBusinessEvent,
          ApiCompanyFile apiCompanyFile,
          PurchaseOrderItemLine orderLine,
          IPurchaseOrder huxleyAggregate,
          IPurchaseOrderFinancialLine financialLine,
          bool isTaxInclusive,
          IPurchaseOrderServiceLocalTax taxServiceLocal)
        {
            // Wraps the aggregate, the financial line as an item line, and the API line so
            // ItemLineHelper can work on them together.
            var calculateItemModel =
              new CalculatePurchaseOrderItemLineModel(huxleyAggregate, financialLine as IPurchaseOrderItemLine,
                                                      orderLine);

            // Foreign orders go through the FX calculation and local orders through the plain
            // amount calculation. Both use the inherited tax code lookup and both tax services.
            if (isForeignBusinessEvent)
            {
                ItemLineHelper.CalculateFXAmount(calculateItemModel, isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
            }
            else
            {
                ItemLineHelper.CalculateAmount(calculateItemModel, isTaxInclusive, TaxCodeLookup, taxServiceLocal, _taxService);
            }
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, PurchaseOrderItem apiEntity, IPurchaseOrder huxleyAggregate)
        {
            // Base validation results are joined lazily with per-line checks. When Lines is null,
            // Maybe falls back to an empty sequence.
            var validationErrors = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate).Concat(
              apiEntity.Lines.Maybe(a => a
                .SelectMany((t, i) =>
                {
                    var errors = new List<ValidationResult>();
                    if (isForeignBusinessEvent)
                    {
                        // Only item lines of a foreign order need a foreign unit price. For the
                        // first line, the message reads "Lines[0].UnitPriceForeign is required for
                        // a foreign item purchase order".
                        if (!t.UnitPriceForeign.HasValue && t.Type == OrderLineType.Item)
                        {
                            errors.Add(new ValidationResult(Core.Base.Error.CreateError(
                                (int)ValidationErrorCodes.MissingValue,
                                null,
                                ValidationCodeExtension.ToMessage(ValidationErrorCodes.MissingValue,
                                    AccountRight.API.Core.Domain.Validation.JSonPath.PathFor<InvoiceItemLine, decimal?>(
                                        l => l.UnitPriceForeign)),
                                string.Format("Lines[{0}].{1} is required for a foreign item purchase order", i,
                                    nameof(t.UnitPriceForeign)), Severity.Error,
                                ValidationErrorCodes.MissingValue.ToString(), "400")));
                        }
                    }

                    return errors;
                })),
              Enumerable.Empty<ValidationResult>());
            if (isForeignBusinessEvent)
            {
                // Foreign orders add the results of the loop-based check below to the sequence.
                validationErrors = validationErrors.Concat(ValidateForeignItemLines(apiEntity.Lines));
            }
            return validationErrors;
        }
        #endregion



        #region -- Private Methods --
        /// <summary>
        /// Walks the lines in order, counting every line so the index matches its position. It adds
        /// an error with a 400 status for each item line with no UnitPriceForeign.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateForeignItemLines(IEnumerable<PurchaseOrderItemLine> lines)
        {
            List<ValidationResult> errors = new List<ValidationResult>();
            int i = 0;
            foreach (var line in lines)
            {
                if (line.Type == OrderLineType.Item)
                {
                    if (!line.UnitPriceForeign.HasValue)
                    {
                        errors.Add(new ValidationResult(Core.Base.Error.CreateError(
                        (int)ValidationErrorCodes.MissingValue,
                        null,
                        ValidationCodeExtension.ToMessage(ValidationErrorCodes.MissingValue,
                        AccountRight.API.Core.Domain.Validation.JSonPath.PathFor<InvoiceItemLine, decimal?>(l => l.UnitPriceForeign)),
                        string.Format("Lines[{0}].{1} is required for a foreign item purchase order", i, nameof(line.UnitPriceForeign)),
                        Severity.Error,
                        ValidationErrorCodes.MissingValue.ToString(),
                        "400")));
                    }
                }
                i++;
            }

            return errors;
        }
        #endregion


        #region --inner classes--
        /// <summary>
        /// Holds the surrogate-key lookups for one order. Each query runs only when its Value is
        /// first read and is reused after that.
        /// </summary>
        private class DependentData
        {
            public DependentData(ICommandContext commandContext, ApiCompanyFile apiCompanyFile, PurchaseOrderItem order)
            {
                // The job map is requested only for UIDs of lines that have a job link. Location
                // and item maps below are built the same way from their own links.
                GetJobs = new Lazy<IDictionary<Guid, ILookup>>(() => commandContext.SurrogateKeyHelper.GetJobsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Job != null).Select(l => l.Job.UID).ToArray())));
                GetLocations = new Lazy<IDictionary<Guid, ILocationLookup>>(() => commandContext.SurrogateKeyHelper.GetLocationKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Location != null).Select(l => l.Location.UID).ToArray())));
                // Asks whether the company file has more than one location. MapPurchaseOrderLine
                // reads this only for inventoried items with no location.
                HasMultipleLocations = new Lazy<bool>(() => commandContext.SurrogateKeyHelper.HasMultipleLocations(apiCompanyFile));
                GetItems = new Lazy<IDictionary<Guid, IItemLookup>>(() => commandContext.SurrogateKeyHelper.GetItemsKeysMap(apiCompanyFile, order.Lines.Maybe(a => a.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray())));
            }
            public Lazy<IDictionary<Guid, ILookup>> GetJobs { get; private set; }
            public Lazy<IDictionary<Guid, ILocationLookup>> GetLocations { get; private set; }
            public Lazy<bool> HasMultipleLocations { get; private set; }
            public Lazy<IDictionary<Guid, IItemLookup>> GetItems { get; private set; }
        }
        #endregion
    }
}
