/*
 * Adapts purchase order commands for company files with multi currency enabled by overriding the
 * base command helper's mapping, tax and validation steps. After the base maps transaction
 * details, foreign currency details are hydrated onto new aggregates and onto existing ones whose
 * entity is a multi currency event, and cleared otherwise. The freight amount and the freight tax
 * base both come from FreightForeign for foreign events and from Freight otherwise. Validate
 * chains a company file compatibility check that returns early on failure, then exchange rate,
 * base, currency UID and paid-order currency checks, through the shared MultiCurrencyHelper.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.MultiCurrency;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.OrderQuote;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// PurchaseOrderRepositoryMultiCurrencyCommandHelperBase for company files with multi currency feature enabled.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <typeparam name="TEntityLine">The entity type.</typeparam>
    public abstract class PurchaseOrderRepositoryMultiCurrencyCommandHelperBase<TEntity, TEntityLine>
        : PurchaseOrderRepositoryCommandHelperBase<TEntity, TEntityLine>
        where TEntity : PurchaseOrderWithMultiCurrencySupport<TEntityLine>
        where TEntityLine : OrderLine, IOrderLineBase
    {
        /// <summary>
        /// Set once by the constructor and used by mapping, event detection and validation alike.
        /// </summary>
        protected readonly IMultiCurrencyHelper MultiCurrencyHelper;

        public PurchaseOrderRepositoryMultiCurrencyCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext, IMultiCurrencyHelper multiCurrencyHelper)
            : base(requestLogWriter, commandContext)
        {
            MultiCurrencyHelper = multiCurrencyHelper;
        }

        protected override void MapApiEntityTransactionDetailsToHuxleyAggregate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity,
            IPurchaseOrder huxleyAggregate, params object[] args)
        {
            // The base mapping runs first, so the currency hydration or clearing below acts on the
            // aggregate after the base has filled it.
            base.MapApiEntityTransactionDetailsToHuxleyAggregate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, args);
            
            /* Handle PUT request with New record. */
            if (huxleyAggregate.IsNew)
            {
                // New aggregates get foreign details whether or not the event is multi currency;
                // the return keeps them out of the existing-record branch.
                MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile, huxleyAggregate, apiEntity);
                return;
            }
            
            /* Handle PUT request with existing record. */
            if (IsMultiCurrencyBusinessEvent(apiCompanyFile, apiEntity))
            {
                MultiCurrencyHelper.HydrateForeignCurrencyDetails(apiCompanyFile, huxleyAggregate, apiEntity);
            }
            else
            {
                // An existing record updated without a multi currency event has its foreign
                // details cleared, so earlier foreign values are not left on the aggregate.
                MultiCurrencyHelper.ClearForeignCurrencyDetails(huxleyAggregate);
            }
        }

        protected override IPurchaseOrderFreightLine MapFreightLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity,
            IPurchaseOrder huxleyAggregate, IPurchaseOrderService huxleyAggregateService)
        {
            var freightLine = base.MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
            // Foreign events copy the nullable FreightForeign as it stands; local events write
            // Freight with null read as 0.
            if (isForeignBusinessEvent)
            {
                freightLine.AmountForeign = apiEntity.FreightForeign;
            }
            else
            {
                freightLine.Amount.Value = apiEntity.Freight.GetValueOrDefault();
            }
            return freightLine;
        }

        protected override void CalculateTaxOnFreightLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate,
            IPurchaseOrderFinancialLine eventLine, TaxCodeLookup taxCodeLookup, IPurchaseOrderServiceLocalTax taxServiceLocal)
        {
            // The tax base follows the same choice as MapFreightLine: FreightForeign (null as 0)
            // for foreign events, Freight (null as 0) otherwise; a missing FreightTaxCode falls
            // back to the default tax code.
            CalculateTaxAmount(companyFile,
                // always use the local amount to calculate
                apiEntity.FreightTaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID), () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]),
                isForeignBusinessEvent ? apiEntity.FreightForeign.GetValueOrDefault() : apiEntity.Freight.GetValueOrDefault(),
                huxleyAggregate,
                eventLine,
                apiEntity.IsTaxInclusive,
                TaxCodeLookup,
                taxServiceLocal);
        }

        protected override bool IsMultiCurrencyBusinessEvent(ApiCompanyFile companyFile, TEntity apiEntity)
        {
            // Entities that do not implement IMultiCurrencyEvent are never treated as multi
            // currency; for the rest the helper decides.
            var apiEntityMultiCurrency = apiEntity as IMultiCurrencyEvent;
            return apiEntityMultiCurrency != null && MultiCurrencyHelper.IsMultiCurrencyBusinessEvent(companyFile, apiEntityMultiCurrency);
        }

        /// <summary>
        /// Only validate more than the basics if the currency is not this company files currency. If
        /// it is this company file currency then validation will be handled as though it were from the
        /// standard (non-multi currency) entities.
        /// </summary>
        /// <param name="isForeignBusinessEvent"></param>
        /// <param name="apiCompanyFile"></param>
        /// <param name="apiEntity"></param>
        /// <param name="huxleyAggregate"></param>
        /// <returns></returns>
        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate)
        {
            // Results are built up lazily with Concat, starting from an empty sequence.
            var validationResults = Enumerable.Empty<ValidationResult>();

            // Foreign 
            var apiEntityMultiCurrency = apiEntity as IMultiCurrencyEvent;
            // Foreign-only checks need both the IMultiCurrencyEvent interface and a foreign event;
            // the exchange rate check below is told through !IsNew whether this is an update.
            if (apiEntityMultiCurrency != null && isForeignBusinessEvent)
            {
                // 1. company file can handle multiple currencies
                var companyFileCanHandleMultipleCurrencies = MultiCurrencyHelper.ValidateCompanyFileForCurrencyCompatibility(apiCompanyFile, apiEntityMultiCurrency);
                // Any compatibility failure is returned on its own, skipping the exchange rate,
                // base, UID and payment checks.
                if (companyFileCanHandleMultipleCurrencies.Any())
                {
                    return companyFileCanHandleMultipleCurrencies;
                }

                // 2. exchange rate required
                validationResults = validationResults.Concat(MultiCurrencyHelper.ValidateCurrencyExchangeRate(apiCompanyFile, apiEntityMultiCurrency, !huxleyAggregate.IsNew) ?? Enumerable.Empty<ValidationResult>());
            }

            // A null from the base is treated as no results.
            validationResults = validationResults.Concat(base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate) ?? Enumerable.Empty<ValidationResult>());

            if (isForeignBusinessEvent)
            {
                // 3. currency where CurrencyUID exists
                validationResults = validationResults.Concat(MultiCurrencyHelper.ValidateCurrencyUid(apiCompanyFile, apiEntity.ForeignCurrency.UID) ?? Enumerable.Empty<ValidationResult>());
            }

            // validate multicurrency whilst during updates
            if (!huxleyAggregate.IsNew)
            {
                // 4. currency CANNOT be updated IF paid to date <> 0.
                // 5. exchange rate CANNOT be updated IF paid to date <> 0.
                if (huxleyAggregate.PaidToDate.Value != decimal.Zero || huxleyAggregate.PaidToDateForeign != decimal.Zero)
                {
                    // A null ForeignCurrency or an unknown UID gives a null id; for example, a
                    // stored ForeignCurrencyId of 5 with no currency in the request compares null
                    // to 5 and fails.
                    var foreignCurrencyId = apiEntity.ForeignCurrency == null ? null : CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, apiEntity.ForeignCurrency.UID)?.RecordId;
                    // Once anything is paid, in local or foreign terms, either a different
                    // currency or a different exchange rate adds one CurrencyUpdate error whose
                    // code text uses the invariant culture.
                    if (foreignCurrencyId != huxleyAggregate.ForeignCurrencyId ||
                        apiEntity.CurrencyExchangeRate != huxleyAggregate.CurrencyExchangeRate)
                    {
                        // 70046 (CurrencyUpdate)
                        validationResults = validationResults.Concat(new[] { new ValidationResult(Error.CreateError((int)ValidationErrorCodes.CurrencyUpdate, null, ValidationErrorCodes.CurrencyUpdate.ToMessage(), "The currency and/or exchange rate cannot be changed for a purchase order with payments.", Severity.Error, ((int)ValidationErrorCodes.CurrencyUpdate).ToString(CultureInfo.InvariantCulture))) });
                    }
                }
            }

            // The sequence is lazy and is evaluated only when the caller enumerates it.
            return validationResults;
        }
    }
}
