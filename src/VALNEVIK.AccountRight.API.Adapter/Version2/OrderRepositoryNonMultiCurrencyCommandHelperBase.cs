/*
 * Adapts the order command helper for company files that accept orders only in their local
 * currency. Freight amounts and the tax on lines and freight come straight from the API entity's
 * values. When a line or the freight has no tax code, the lookup's default tax code is used
 * instead. Validation adds an error when the entity names a currency whose code differs from the
 * file's local currency code, and the multi-currency check always returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public abstract class
        OrderRepositoryNonMultiCurrencyCommandHelperBase<TEntity, TEntityLine> :
        OrderRepositoryCommandHelperBase<TEntity, TEntityLine>
        where TEntity : OrderWithLines<TEntityLine>
        where TEntityLine : OrderLine, IOrderLineBase
    {
        /// <summary>
        /// Subclasses supply this message text, which becomes the error detail when Validate
        /// rejects a foreign currency.
        /// </summary>
        protected abstract string ForeignCurrencyNotSupportedErrorMessage { get; }

        public OrderRepositoryNonMultiCurrencyCommandHelperBase(
            IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }
        protected override ISaleOrderFreightLine MapFreightLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile,
            TEntity apiEntity, ISaleOrder huxleyAggregate, ISaleOrderService huxleyAggregateService)
        {
            var result =
                base.MapFreightLine(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate,
                    huxleyAggregateService);

            // Overwrites whatever amount the base mapping produced with the entity's freight
            // value; a null freight becomes zero.
            result.Amount.Value = apiEntity.Freight.GetValueOrDefault();
            return result;
        }

        protected override void CalculateTaxOnLine(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile,
            TEntityLine orderLine, ISaleOrder huxleyAggregate, ISaleOrderFinancialLine financialLine, bool isTaxInclusive,
            ISaleOrderServiceLocalTax taxServiceLocal)
        {
            // Resolves the line's tax code by UID, falling back to the lookup's default tax code
            // otherwise, and computes tax on the line total using the caller's tax-inclusive flag.
            CalculateTaxAmount(
                apiCompanyFile,
                orderLine.TaxCode
                    .Maybe(t => TaxCodeLookup.GetTaxCode(t.UID))
                    .IfNull(() => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]),
                orderLine.Total,
                huxleyAggregate,
                financialLine,
                isTaxInclusive,
                TaxCodeLookup,
                taxServiceLocal);
        }

        protected override void CalculateTaxOnFreightLine(bool isForeignBusinessEvent, ApiCompanyFile companyFile, TEntity apiEntity,
            ISaleOrder huxleyAggregate, ISaleOrderFinancialLine eventLine, TaxCodeLookup taxCodeLookup,
            ISaleOrderServiceLocalTax taxServiceLocal)
        {
            // Same resolution as for lines: the freight tax code is looked up by UID, with the
            // default tax code as the fallback.
            var freightTaxCode = apiEntity.FreightTaxCode.Maybe(t => TaxCodeLookup.GetTaxCode(t.UID)).IfNull(
                () => TaxCodeLookup.TaxCodes[TaxCodeLookup.GetDefaultTaxCodeId()]);

            // Freight tax uses the entity's own tax-inclusive flag and a null freight counts as
            // zero.
            CalculateTaxAmount(companyFile,
                freightTaxCode,
                apiEntity.Freight.GetValueOrDefault(), huxleyAggregate, eventLine,
                apiEntity.IsTaxInclusive, TaxCodeLookup, taxServiceLocal);
        }

        protected override IEnumerable<ValidationResult> Validate(bool isForeignBusinessEvent, ApiCompanyFile apiCompanyFile,
            TEntity apiEntity, ISaleOrder huxleyAggregate)
        {
            // A null result from the base is treated as an empty sequence so that an error can
            // still be appended.
            var result = base.Validate(isForeignBusinessEvent, apiCompanyFile, apiEntity, huxleyAggregate) ??
                         Enumerable.Empty<ValidationResult>();

            // With no foreign currency given, the order is already local, so there is nothing
            // extra to check.
            if (apiEntity.ForeignCurrency == null) return result;

            var currencyDto = CommandContext.SurrogateKeyHelper.GetCurrencyByUid(apiCompanyFile,
                apiEntity.ForeignCurrency.UID);

            // For example, a local code of AUD and a currency resolving to AUD passes, while an
            // unknown UID (null DTO) falls through to the error.
            if (currencyDto != null && currencyDto.Code == apiCompanyFile.LocalCurrencyCode) return result;

            // New aggregates get the POST error code and existing ones the PUT code.
            var error = huxleyAggregate.IsNew
                ? ValidationErrorCodes.ForeignCurrencyNotSupportedPost
                : ValidationErrorCodes.ForeignCurrencyNotSupportedPut;

            var errorCode = (int)error;

            // The error carries the JSON path of ForeignCurrency, the numeric code as text, and
            // HTTP status 400.
            result = result.Concat(new[]
            {
                new ValidationResult(Error.CreateError(
                    errorCode,
                    null,
                    error.ToMessage(JSonPath.PathFor<TEntity, CurrencyLink>(o => o.ForeignCurrency)),
                    ForeignCurrencyNotSupportedErrorMessage,
                    Severity.Error,
                    errorCode.ToString(),
                    "400"))
            });

            return result;
        }

        protected override bool IsMultiCurrencyBusinessEvent(ApiCompanyFile companyFile, TEntity apiEntity)
        {
            // Every order handled here is treated as single-currency.
            return false;
        }
    }
}
