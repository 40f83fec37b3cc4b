/*
 * Adapts purchase order commands for company files with multi currency disabled. Freight amounts
 * and the tax on lines and freight are always worked out from local values, Freight and each
 * line's Total, whatever isForeignBusinessEvent says, and IsMultiCurrencyBusinessEvent always
 * answers false. Validation accepts the order only when no ForeignCurrency is given or it resolves
 * to the company file's local currency code; otherwise it adds one not-supported error whose code
 * tells new records from updates and whose text the derived class supplies.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.OrderQuote;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// PurchaseOrderRepositoryNonMultiCurrencyCommandHelperBase for company files with multi currency feature disabled.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <typeparam name="TEntityLine">The entity type.</typeparam>
    public abstract class PurchaseOrderRepositoryNonMultiCurrencyCommandHelperBase<TEntity, TEntityLine>
        : PurchaseOrderRepositoryCommandHelperBase<TEntity, TEntityLine>
        where TEntity : PurchaseOrderWithLines<TEntityLine>
        where TEntityLine : OrderLine, IOrderLineBase
    {
        public PurchaseOrderRepositoryNonMultiCurrencyCommandHelperBase(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        protected override IPurchaseOrderFreightLine MapFreightLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity,
            IPurchaseOrder huxleyAggregate, IPurchaseOrderService huxleyAggregateService)
        {
            var freightLine = base.MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate, huxleyAggregateService);
            // Overwrites whatever amount the base set, with a null Freight written as 0.
            freightLine.Amount.Value = apiEntity.Freight.GetValueOrDefault();
            return freightLine;
        }

        protected override void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntityLine orderLine, IPurchaseOrder huxleyAggregate, IPurchaseOrderFinancialLine financialLine, bool isTaxInclusive, IPurchaseOrderServiceLocalTax taxServiceLocal)
        {
            // Each line is taxed on its Total with its own tax code, or the default tax code when
            // the line has none; the foreign flag is ignored.
            CalculateTaxAmount(apiCompanyFile,
                // always use the local amount to calculate
                orderLine.TaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID), () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]),
                orderLine.Total,
                huxleyAggregate,
                financialLine,
                isTaxInclusive,
                TaxCodeLookup,
                taxServiceLocal);
        }

        protected override void CalculateTaxOnFreightLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate,
            IPurchaseOrderFinancialLine eventLine, TaxCodeLookup taxCodeLookup, IPurchaseOrderServiceLocalTax taxServiceLocal)    
        {
            // Freight is taxed on Freight with null read as 0, using FreightTaxCode or the default
            // tax code.
            CalculateTaxAmount(companyFile,
                // always use the local amount to calculate
                apiEntity.FreightTaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID), () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]),
                apiEntity.Freight.GetValueOrDefault(),
                huxleyAggregate,
                eventLine,
                apiEntity.IsTaxInclusive,
                TaxCodeLookup,
                taxServiceLocal);
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile, TEntity apiEntity, IPurchaseOrder huxleyAggregate)
        {
            var validationResults = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate) ?? Enumerable.Empty<ValidationResult>();
            // The lookup happens only when a link is supplied; an unknown UID leaves currency
            // null.
            var currency = apiEntity.ForeignCurrency == null ? null : CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile, apiEntity.ForeignCurrency.UID);
            // Since && binds tighter than ||, the order passes with no link, or with a link that
            // resolves to the local currency code; a link to another code or to no currency adds
            // NotSupportedForeignCurrency for new records or NotSupportedPatchForeignCurrency for
            // updates, with the message path pointing at ForeignCurrency.
            return apiEntity.ForeignCurrency == null || currency != null && currency.Code == apiCompanyFile.LocalCurrencyCode
                ? validationResults
                : validationResults.Concat(new[]
                {
                    new ValidationResult(Core.Base.Error.CreateError(
                        huxleyAggregate.IsNew ? (int)ValidationErrorCodes.NotSupportedForeignCurrency : (int)ValidationErrorCodes.NotSupportedPatchForeignCurrency,
                        null,
                        (huxleyAggregate.IsNew ? ValidationErrorCodes.NotSupportedForeignCurrency : ValidationErrorCodes.NotSupportedPatchForeignCurrency).ToMessage(JSonPath.PathFor<TEntity, CurrencyLink>(o => o.ForeignCurrency)),
                        ForeignCurrencyNotSupportedErrorMessage,
                        Severity.Error,
                        huxleyAggregate.IsNew ? ((int)ValidationErrorCodes.NotSupportedForeignCurrency).ToString() : ((int)ValidationErrorCodes.NotSupportedPatchForeignCurrency).ToString()))
                });
        }

        protected override bool IsMultiCurrencyBusinessEvent(ApiCompanyFile companyFile, TEntity apiEntity)
        {
            return false; /* with the MultiCurrency feature disabled, multicurrency business events will never be supported. */
        }
        
        /// <summary>
        /// Derived helpers supply the readable text placed in the not-supported error.
        /// </summary>
        protected abstract string ForeignCurrencyNotSupportedErrorMessage { get; }
    }
}
