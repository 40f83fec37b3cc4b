/*
 * Fills the item-bill parts of a Huxley purchase on top of the shared bill mapping in
 * BillRepositoryCommandHelperBase. PrepareSurrogateKeyMaps resolves the named accounts and items
 * with one lookup each, and MapLine reads those maps, refusing with a ValidationException any line
 * whose item or account did not resolve. PrepareMapLines appends the freight as an extra pair,
 * which MapLine and CalculateTaxAmount tell apart from item lines by its Huxley line type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// Maps an item bill onto a Huxley purchase: its lines are items received at a location (a line's account is the
    /// item's purchase account unless it names one), and its freight the freight line; the amounts and tax of an item line
    /// are worked out by the item line calculation.
    /// </summary>
    public class BillItemRepositoryCommandHelper : BillRepositoryCommandHelperBase<BillItem, BillItemLine>
    {
        public BillItemRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override PurchaseLayoutType LayoutType => PurchaseLayoutType.ItemsForStockAndFreight;

        public override IPurchaseEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, BillItem apiEntity, IPurchaseEvent huxleyAggregate, params object[] args)
        {
            // The base mapping runs first, and the item-bill header fields below overwrite its
            // result.
            var result = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            // A null or empty ShipToAddress falls back to the supplier card's default shipping
            // address; a purchase with no CardId passes 0.
            result.Address = string.IsNullOrEmpty(apiEntity.ShipToAddress)
                ? CommandContext.SurrogateKeyHelper.GetDefaultShippingAddress(apiCompanyFile, result.CardId.GetValueOrDefault())
                : apiEntity.ShipToAddress;
            result.ShippingMethodId = CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
            result.Comment = apiEntity.Comment;

            return result;
        }

        /// <summary>The bill's lines and, last, its freight (the bill's freight line, or a new one to the linked freight account).</summary>
        protected override IEnumerable<Tuple<BillItemLine, IPurchaseEventLineBase>> PrepareMapLines(ApiCompanyFile companyFile, BillItem apiEntity, IPurchaseEventService huxleyAggregateService, IPurchaseEvent huxleyAggregate)
        {
            // A freight line already on the purchase is reused rather than adding another one;
            // SingleOrDefault throws if the purchase holds more than one.
            var freightLine = huxleyAggregate.Lines.OfType<IPurchaseEventFreightLine>().SingleOrDefault() ?? huxleyAggregateService.GetNewFreightLine();
            // ToList materialises the lines so the freight pair can be appended after the base
            // lines.
            var lines = base.PrepareMapLines(companyFile, apiEntity, huxleyAggregateService, huxleyAggregate).ToList();

            // Only a freight line without an account gets the PurchaseFreight default; an account
            // that is already set is kept.
            if (freightLine.AccountId == null)
            {
                freightLine.AccountId = CommandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile, DefaultAccountSettingType.PurchaseFreight);
            }

            // For a foreign bill the local freight is the foreign amount divided by the rate,
            // rounded to cents away from zero: 100 at rate 0.75 gives 133.33. A missing rate
            // counts as 1 and a missing amount as 0.
            lines.Add(new Tuple<BillItemLine, IPurchaseEventLineBase>(new BillItemLine
            {
                TaxCode = apiEntity.FreightTaxCode,
                Total = apiEntity.IsForeignBill
                    ? Math.Round(apiEntity.FreightForeign.GetValueOrDefault() / apiEntity.CurrencyExchangeRate.GetValueOrDefault(1), 2, MidpointRounding.AwayFromZero)
                    : apiEntity.Freight.GetValueOrDefault(),
                TotalForeign = apiEntity.IsForeignBill ? apiEntity.FreightForeign.GetValueOrDefault() : 0m
            }, freightLine));
            return lines;
        }

        protected override BillSurrogateKeys PrepareSurrogateKeyMaps(ApiCompanyFile companyFile, BillItem apiEntity)
        {
            var surrogateKeys = base.PrepareSurrogateKeyMaps(companyFile, apiEntity);
            var lines = apiEntity.Lines ?? new List<BillItemLine>();
            // Lines may be null. Only lines that name an account or an item contribute UIDs, so an
            // item line without an account still maps and later takes the item's purchase account.
            surrogateKeys.AccountLookups = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile, lines.Where(l => l.Account != null).Select(l => l.Account.UID).ToArray());
            surrogateKeys.ItemLookups = CommandContext.SurrogateKeyHelper.GetItemsKeysMap(companyFile, lines.Where(l => l.Item != null).Select(l => l.Item.UID).ToArray());
            return surrogateKeys;
        }

        protected override void MapLine(ApiCompanyFile companyFile, BillItemLine apiLine, IPurchaseEventFinancialLine huxleyLine, BillSurrogateKeys surrogateKeys)
        {
            // The freight line takes the prepared total directly, and AmountForeign is set only
            // for a foreign bill.
            if (huxleyLine is IPurchaseEventFreightLine)
            {
                huxleyLine.Amount.Value = apiLine.Total;
                huxleyLine.AmountForeign = apiLine.IsForeignBill ? apiLine.TotalForeign : null;
                return;
            }

            // Financial lines that are neither freight nor item lines are left unchanged here.
            var itemLine = huxleyLine as IPurchaseEventItemLine;
            if (itemLine == null)
            {
                return;
            }

            // An item that is missing, or absent from ItemLookups, stops the mapping with
            // ItemNotFound on the path Item.
            if (apiLine.Item == null || !surrogateKeys.ItemLookups.TryGetValue(apiLine.Item.UID, out var item))
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.ItemNotFound, "Item") });
            }

            ILookup account = null;
            // The account is optional, but an account the line names must resolve.
            if (apiLine.Account != null && !surrogateKeys.AccountLookups.TryGetValue(apiLine.Account.UID, out account))
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.AccountNotFound, "Account") });
            }

            // The cast expects ItemLookups to hold ItemLookup values, which carry the purchase
            // account and default receive location used below.
            var itemLookup = (ItemLookup)item;
            itemLine.ItemId = item.Id;
            itemLine.JobId = GetJobId(apiLine, surrogateKeys);
            itemLine.AccountId = account?.Id ?? itemLookup.PurchaseAccountId;
            // A non-inventoried item gets no location. Otherwise a named location is looked up on
            // its own and gives null if not found; without one, the item's default receive
            // location is used, then the company default.
            itemLine.LocationId = !item.IsInventoried
                ? null
                : apiLine.Location != null
                    ? CommandContext.SurrogateKeyHelper.GetLocationKeysMap(companyFile, new[] { apiLine.Location.UID }).Maybe(l => l.TryGetValue(apiLine.Location.UID, out var location) ? (int?)location.Id : null)
                    : itemLookup.DefaultReceiveLocationId ?? CommandContext.SurrogateKeyHelper.GetDefaultLocationId(companyFile, true);
            // An inventoried item must end with a location, so a named location UID that did not
            // resolve is reported here.
            if (item.IsInventoried && itemLine.LocationId == null)
            {
                throw new ValidationException(new[] { new ValidationResult(ValidationErrorCodes.GeneralEntityNotFoundId, "Location.UID") });
            }

            itemLine.UnitOfMeasure = apiLine.UnitOfMeasure;
        }

        protected override void CalculateTaxAmount(ApiCompanyFile companyFile, BillItemLine apiLine, IPurchaseEvent huxleyAggregate, IPurchaseEventFinancialLine eventLine, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, IPurchaseEventServiceLocalTax taxServiceLocal)
        {
            // Lines other than item lines, the freight line among them, use the base tax
            // calculation. Item lines go through ItemLineHelper, on foreign or local amounts
            // according to IsForeignBill.
            var itemLine = eventLine as IPurchaseEventItemLine;
            if (itemLine == null)
            {
                base.CalculateTaxAmount(companyFile, apiLine, huxleyAggregate, eventLine, isTaxInclusive, taxCodeLookup, taxServiceLocal);
                return;
            }

            var model = new CalculatePurchaseEventItemLineModel(huxleyAggregate, itemLine, apiLine);
            var taxService = companyFile.CreateService<ITaxServiceLocal>();
            if (apiLine.IsForeignBill)
            {
                ItemLineHelper.CalculateFXAmount(model, isTaxInclusive, taxCodeLookup, taxServiceLocal, taxService);
            }
            else
            {
                ItemLineHelper.CalculateAmount(model, isTaxInclusive, taxCodeLookup, taxServiceLocal, taxService);
            }
        }
    }
}
