/*
 * Maps service-layout bills from the API contract onto purchase event aggregates. After the base
 * mapping it sets the shipping address, shipping method and comment. PrepareMapLines appends an
 * extra API line carrying the bill's freight and pairs it with the aggregate's freight line.
 * MapLine copies amounts, account, job and unit fields, converting foreign amounts by the exchange
 * rate. CalculateTaxAmount sends freight to the base and service lines to ServiceLineHelper.
 * Account UIDs are resolved once in PrepareSurrogateKeyMaps and checked per line in MapLine.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using PurchaseLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.PurchaseLayoutType;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class BillServiceRepositoryCommandHelper :
        BillRepositoryCommandHelperBase<BillService, BillServiceLine>
    {
        protected const string AccountSurrogateKeyName = "Account";
        protected const string JobSurrogateKeyName = "Job";


        public BillServiceRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override PurchaseLayoutType LayoutType
        {
            get { return PurchaseLayoutType.Service; }
        }

        public override IPurchaseEvent MapApiEntityToHuxleyAggregate(
            ApiCompanyFile apiCompanyFile, BillService apiEntity, IPurchaseEvent huxleyAggregate, params object[] args)
        {
            var result = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);

            // A null or empty ShipToAddress falls back to the card's default shipping address. A
            // missing CardId is passed as 0.
            result.Address = string.IsNullOrEmpty(apiEntity.ShipToAddress)
                ? CommandContext.SurrogateKeyHelper.GetDefaultShippingAddress(apiCompanyFile, result.CardId.GetValueOrDefault())
                : apiEntity.ShipToAddress;
            huxleyAggregate.ShippingMethodId =
                CommandContext.SurrogateKeyHelper.GetShippingMethodId(apiCompanyFile, apiEntity.ShippingMethod, true);
            huxleyAggregate.Comment = apiEntity.Comment;

            return result;
        }

        protected override IEnumerable<Tuple<BillServiceLine, IPurchaseEventLineBase>> PrepareMapLines(
            ApiCompanyFile companyFile, BillService apiEntity,
            IPurchaseEventService huxleyAggregateService, IPurchaseEvent huxleyAggregate)
        {
            // The freight line is taken before the base maps the other lines. SingleOrDefault
            // yields null when there is none and throws when there is more than one.
            IPurchaseEventFreightLine eventLine =
                huxleyAggregate.Lines.OfType<IPurchaseEventFreightLine>().SingleOrDefault();
            var lines = base.PrepareMapLines(companyFile, apiEntity, huxleyAggregateService, huxleyAggregate).ToList();

            if (eventLine == null)
            {
                // With no existing freight line, the service supplies a new one.
                eventLine = huxleyAggregateService.GetNewFreightLine();
            }

            // An account already on the freight line is kept. Only a missing one is filled from
            // the default purchases account.
            if (eventLine.AccountId == null)
            {
                int? defaultAccountId =
                    CommandContext.DefaultAccountHelper.GetDefaultAccountId(companyFile, DefaultAccountSettingType.Purchases);
                eventLine.AccountId = defaultAccountId;
            }

            decimal? foreignTotal;
            decimal? total;
            // A foreign bill divides FreightForeign by the exchange rate and rounds to 2 places
            // away from zero. A missing rate counts as 1 and missing freight as 0. For example,
            // 100 at a rate of 0.75 gives 133.33. A rate of zero makes the decimal division throw.
            if (apiEntity.IsForeignBill)
            {
                foreignTotal = apiEntity.FreightForeign.GetValueOrDefault();
                total = Math.Round(
                    apiEntity.FreightForeign.GetValueOrDefault() / apiEntity.CurrencyExchangeRate.GetValueOrDefault(1), 2,
                    MidpointRounding.AwayFromZero);
            }
            else
            {
                // A local bill has no foreign amount, and its total is Freight or 0.
                foreignTotal = 0m;
                total = apiEntity.Freight.GetValueOrDefault();
            }

            // The freight pair is always appended after the base lines, even when the freight is
            // 0. Its API line carries only a tax code and totals.
            lines.Add(new Tuple<BillServiceLine, IPurchaseEventLineBase>(new BillServiceLine
                                                                         {
                                                                             TaxCode = apiEntity.FreightTaxCode,
                                                                             Total = total.Value,
                                                                             TotalForeign = foreignTotal.Value
                                                                         }, eventLine));
            return lines;
        }

        protected override void MapLine(ApiCompanyFile companyFile, BillServiceLine apiLine,
            IPurchaseEventFinancialLine huxleyLine, BillSurrogateKeys surrogateKeys)
        {
            // A foreign amount is converted the same way as freight. For example, a TotalForeign
            // of 50 at a rate of 2 gives 25.00, and a missing rate counts as 1.
            if (apiLine.IsForeignBill)
            {
                huxleyLine.AmountForeign = apiLine.TotalForeign;
                huxleyLine.Amount.Value = Math.Round(
                    apiLine.TotalForeign.GetValueOrDefault()/apiLine.CurrencyExchangeRate.GetValueOrDefault(1), 2,
                    MidpointRounding.AwayFromZero);
            }
            else
            {
                huxleyLine.Amount.Value = apiLine.Total;
                // Local lines record a foreign amount of 0.
                huxleyLine.AmountForeign = 0m;
            }

            // Service lines do are also have an Account and a Job
            var eventLine = huxleyLine as IPurchaseEventLine;

            // Only IPurchaseEventLine instances get the account, job, description and unit fields.
            // Other financial lines keep just the amounts set above.
            if (eventLine != null)
            {
                // check account lookup
                if (apiLine.Account != null)
                {
                    // An account UID missing from the map built by PrepareSurrogateKeyMaps raises
                    // validation error 3001 against UID before any of these fields are written.
                    if (!surrogateKeys.AccountLookups.ContainsKey(apiLine.Account.UID))
                    {
                        throw new ValidationException(
                            new[]
                            {
                                new ValidationResult(
                                    Error.CreateError(3001,
                                        string.Format("The Account with UID of '{0}' cannot be found.",
                                            apiLine.Account.UID), "UID"))
                            });
                    }
                }
                var surrogateKeyId = GetJobId(apiLine, surrogateKeys);

                // When Account is set, the check above guarantees the indexer finds its UID.
                eventLine.AccountId = apiLine.Account.Maybe(_ => surrogateKeys.AccountLookups[apiLine.Account.UID].Id);
                eventLine.JobId = surrogateKeyId;
                // eventLine is the same object as huxleyLine, so these amounts repeat the ones
                // above. In the local case AmountForeign stays at the 0 set earlier.
                if (apiLine.IsForeignBill)
                {
                    eventLine.AmountForeign = apiLine.TotalForeign;
                    eventLine.Amount.Value = Math.Round(
                        apiLine.TotalForeign.GetValueOrDefault()/apiLine.CurrencyExchangeRate.GetValueOrDefault(1), 2,
                        MidpointRounding.AwayFromZero);
                }
                else
                {
                    eventLine.Amount.Value = apiLine.Total;
                }
                // The description, unit count, unit of measure, unit prices and discount are
                // copied as given, with no computation here.
                eventLine.Description = apiLine.Description;
                eventLine.UnitCount = apiLine.UnitCount;
                eventLine.UnitOfMeasure = apiLine.UnitOfMeasure;
                eventLine.UnitAmount = apiLine.UnitPrice;
                eventLine.UnitAmountForeign = apiLine.UnitPriceForeign;
                eventLine.PercentDiscount = apiLine.DiscountPercent;
            }
        }

        protected override BillSurrogateKeys PrepareSurrogateKeyMaps(ApiCompanyFile companyFile, BillService apiEntity)
        {
            // Only the lines of the API entity are searched for account UIDs. The freight line
            // added in PrepareMapLines has no account and is not among them.
            BillSurrogateKeys surrogateKeys = base.PrepareSurrogateKeyMaps(companyFile, apiEntity);

            //
            // Look at accounts
            IDictionary<Guid, ILookup> accountLookups = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                apiEntity.Lines.Where(i => i.Account != null).Select(i => i.Account.UID).ToArray());
            surrogateKeys.AccountLookups = accountLookups;

            return surrogateKeys;
        }

        protected override void CalculateTaxAmount(ApiCompanyFile companyFile, 
            BillServiceLine apiLine, 
            IPurchaseEvent huxleyAggregate,
            IPurchaseEventFinancialLine eventLine,
            bool isTaxInclusive, TaxCodeLookup taxCodeLookup,
            IPurchaseEventServiceLocalTax taxServiceLocal)
        {
            // Freight lines are handled by the base tax calculation.
            if (eventLine is IPurchaseEventFreightLine)
            {
                base.CalculateTaxAmount(companyFile, apiLine, huxleyAggregate, eventLine, isTaxInclusive, taxCodeLookup,
                    taxServiceLocal);
            }
            else
            {
                var eventServiceLine = eventLine as IPurchaseEventLine;
                
                if (eventServiceLine != null)
                {
                    // A second local tax service is created from the company file on each call and
                    // passed alongside taxServiceLocal.
                    ITaxServiceLocal taxLocalServiceThatCanCalculate = companyFile.CreateService<ITaxServiceLocal>();
                    // Foreign bills go to the FX calculation and local bills to the plain one.
                    // Both build the same line model from the aggregate, the event line and the
                    // API line.
                    if (apiLine.IsForeignBill)
                    {
                        ServiceLineHelper.CalculateFXAmount(
                            new CalculatePurchaseBillServiceLineModel(huxleyAggregate, eventServiceLine, apiLine),
                            isTaxInclusive, taxCodeLookup, taxServiceLocal, taxLocalServiceThatCanCalculate);
                    }
                    else
                    {
                        ServiceLineHelper.CalculateAmount(
                            new CalculatePurchaseBillServiceLineModel(huxleyAggregate, eventServiceLine, apiLine),
                            isTaxInclusive, taxCodeLookup, taxServiceLocal, taxLocalServiceThatCanCalculate);
                    }
                }

            }
        }
    }
}
