/*
 * Translates service-layout invoices from the API contract onto the Huxley sale event aggregate by
 * adding service-specific steps to the generic invoice command base. Mapping calls the base logic
 * first, then sets the ship-to address and, per line, the account, unit and discount fields.
 * GetSurrogateKeys builds an account lookup stored under the "Account" key, which MapLine and
 * ValidateSurrogateKeysExistence then read, so it must run before either of them. Tax calculation
 * calls the base and then recalculates service line amounts through ServiceLineHelper, in foreign
 * or local mode. Validation requires TotalForeign on Regular lines of foreign-currency invoices,
 * for both posts and updates.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;
    using VALNEVIK.AccountRight.API.Core.Domain.Validation;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.Lines;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using InvoiceLayoutType = VALNEVIK.AccountRight.API.Version2.Contracts.InvoiceLayoutType;

    /// <summary>
    /// Handles the translation of the InvoiceService API entity to Huxley(ar) Objects
    /// </summary>
    public class InvoiceServiceRepositoryCommandHelper : InvoiceRepositoryCommandHelperBase<InvoiceService, InvoiceServiceLine>
    {
        public InvoiceServiceRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Tells the base class which invoice layout this helper handles.
        /// </summary>
        protected override InvoiceLayoutType InvoiceType => InvoiceLayoutType.Service;

        public override ISaleEvent MapApiEntityToHuxleyAggregate(ApiCompanyFile apiCompanyFile, InvoiceService apiEntity, ISaleEvent huxleyAggregate, params object[] args)
        {
            // The base mapping runs first so that invoice.CardId is already set when the default
            // shipping address is looked up from it.
            var invoice = base.MapApiEntityToHuxleyAggregate(apiCompanyFile, apiEntity, huxleyAggregate, args);
            // A null or empty ShipToAddress falls back to the card's default shipping address. A
            // card ID with no value is passed as 0 through GetValueOrDefault.
            invoice.Address = string.IsNullOrEmpty(apiEntity.ShipToAddress)
                ? this.CommandContext.SurrogateKeyHelper.GetDefaultShippingAddress(apiCompanyFile, invoice.CardId.GetValueOrDefault())
                : apiEntity.ShipToAddress;

            return invoice;
        }

        /// <summary>
        /// For foreign-currency updates, each Regular line must carry TotalForeign. Null lines and
        /// lines of other types are skipped without error.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(IEnumerable<InvoiceServiceLine> lines)
        {
            if (lines is null)
            {
                // A null line collection produces no errors.
                return Enumerable.Empty<ValidationResult>();
            }

            var validationResults = new List<ValidationResult>();

            // The index counts every element, including null and non-Regular lines, so the
            // reported position matches the submitted array. For example, if the third line lacks
            // TotalForeign, the error reads Lines[2].
            var rowIndex = 0;
            foreach (var line in lines)
            {
                if (line is not null && line.Type == InvoiceLineType.Regular)
                {
                    if (!line.TotalForeign.HasValue)
                    {
                        validationResults.Add(new ValidationResult(
                            Error.CreateError(
                                (int)ValidationErrorCodes.ValueRequired,
                                message: ValidationErrorCodes.ValueRequired.ToMessage(JSonPath.PathFor<InvoiceServiceLine, decimal?>((InvoiceServiceLine l) => l.TotalForeign)),
                                field: $"Lines[{rowIndex}].{nameof(InvoiceServiceLine.TotalForeign)} is required for a foreign currency invoice with service layout",
                                severity: Severity.Error,
                                errorCode: ((int)ValidationErrorCodes.ValueRequired).ToString(),
                                status: "400"
                            )
                        ));
                    }
                }

                // This increment sits outside the Regular check so that skipped lines still
                // advance the index.
                rowIndex++;
            }

            return validationResults;
        }

        protected override IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<InvoiceServiceLine> lines)
        {
            // Local-currency updates add no service-specific line rules.
            return Enumerable.Empty<ValidationResult>();
        }

        protected override void CalculateTaxAmount(ApiCompanyFile companyFile, Tuple<InvoiceServiceLine, ISaleEventLineBase> lineMap, ISaleEvent huxleyAggregate, ISaleEventFinancialLine eventLine, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, ISaleEventServiceLocalTax taxServiceLocal)
        {
            // The base computes the generic tax first. Service lines then have their amounts
            // recalculated below.
            base.CalculateTaxAmount(companyFile, lineMap, huxleyAggregate, eventLine, isTaxInclusive, taxCodeLookup, taxServiceLocal);

            var line = lineMap.Item1;

            // Only lines whose Huxley counterpart is an ISaleEventLine are recalculated. Other
            // line kinds keep the base result.
            if (lineMap.Item2 is ISaleEventLine serviceEventLine)
            {
                var huxleyTaxServiceLocal = companyFile.CreateService<ITaxServiceLocal>();

                // The aggregate's IsForeignSale flag chooses between the FX calculation and the
                // local one. Both receive the same model, which wraps the aggregate, the Huxley
                // line and the API line.
                if (huxleyAggregate.IsForeignSale)
                {
                    Helpers.ServiceLineHelper.CalculateFXAmount<ISaleEvent, ISaleEventLine, ICalculateAPIServiceLineFXModel>(
                        new Helpers.CalculateServiceModel.CalculateSaleInvoiceServiceLineModel(huxleyAggregate, serviceEventLine, line),
                        isTaxInclusive,
                        taxCodeLookup,
                        taxServiceLocal,
                        huxleyTaxServiceLocal
                    );
                }
                else
                {
                    Helpers.ServiceLineHelper.CalculateAmount<ISaleEvent, ISaleEventLine, ICalculateAPIServiceLineFXModel>(
                        new Helpers.CalculateServiceModel.CalculateSaleInvoiceServiceLineModel(huxleyAggregate, serviceEventLine, line),
                        isTaxInclusive,
                        taxCodeLookup,
                        taxServiceLocal,
                        huxleyTaxServiceLocal
                    );
                }
            }
        }

        protected override void MapLine(InvoiceServiceLine apiLine, ISaleEventFinancialLine huxleyLine, IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys)
        {
            // The base maps the fields shared by all layouts before the service-only fields are
            // set.
            base.MapLine(apiLine, huxleyLine, surrogateKeys);

            // specific to service entities

            if (apiLine.Account is not null)
            {
                // The account UID is resolved through the "Account" map that GetSurrogateKeys
                // builds from these same lines. Lines without an account leave AccountId
                // untouched.
                huxleyLine.AccountId = surrogateKeys["Account"][apiLine.Account.UID].Id;
            }

            // Unit, price and discount fields exist only on ISaleEventLine. Other line kinds
            // receive only the account.
            if (huxleyLine is ISaleEventLine isel)
            {
                isel.UnitCount = apiLine.UnitCount;
                isel.UnitOfMeasure = apiLine.UnitOfMeasure;
                // The contract's UnitPrice is stored as the Huxley UnitAmount, and
                // UnitPriceForeign as UnitAmountForeign.
                isel.UnitAmount = apiLine.UnitPrice;
                isel.UnitAmountForeign = apiLine.UnitPriceForeign;
                isel.PercentDiscount = apiLine.DiscountPercent;
            }
        }

        protected override ISaleEventLineBase BuildNewLine(InvoiceServiceLine apiLine, ISaleEventService huxleyAggregateService)
        {
            // If the base builds no line for this API line, a fresh line is taken from the
            // aggregate service.
            return base.BuildNewLine(apiLine, huxleyAggregateService) ?? huxleyAggregateService.GetNewLine();
        }

        protected override IDictionary<string, IDictionary<Guid, ILookup>> GetSurrogateKeys(ApiCompanyFile companyFile, Tuple<InvoiceServiceLine, ISaleEventLineBase>[] linesMap)
        {
            // The base keys are gathered first, and the account map is added to the same
            // dictionary.
            var result = base.GetSurrogateKeys(companyFile, linesMap);

            // Only lines that reference an account contribute a UID. The UIDs are passed on
            // without removing duplicates.
            var accountsKeysMap = this.CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(
                companyFile,
                 linesMap
                    .Where(t => t.Item1.Account is not null)
                    .Select(t => t.Item1.Account.UID)
                    .ToArray());

            // The map is stored under "Account", the key that MapLine and
            // ValidateSurrogateKeysExistence look up.
            result.Add("Account", accountsKeysMap);
            return result;
        }

        protected override IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(IDictionary<string, IDictionary<Guid, ILookup>> surrogateKeys, IEnumerable<InvoiceServiceLine> linesMap)
        {
            // Each line's account is checked against the map using a 1-based position, so the
            // first line is 1. SelectMany is deferred, so the checks run only when the results are
            // enumerated.
            var lineValidationResult = linesMap.SelectMany((line, idx) => ValidateSurrogateKey(surrogateKeys["Account"], line.Account, idx + 1));
            // Base validation results come first, followed by the account results.
            return base.ValidateSurrogateKeysExistence(surrogateKeys, linesMap)
                .Concat(lineValidationResult);
        }

        /// <summary>
        /// Applies the same TotalForeign rule to foreign-currency posts, with error messages built
        /// by the local Error function.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<InvoiceServiceLine> invoiceLines)
        {
            var validationResults = new List<ValidationResult>();

            if (invoiceLines is null)
            {
                return validationResults;
            }

            // Starts at -1 and is incremented at the top of the loop, so the first line gets index
            // 0 and every line advances it.
            var rowIndex = -1;

            foreach (var line in invoiceLines)
            {
                rowIndex++;

                if (line.Type == InvoiceLineType.Regular)
                {
                    // Lines of type Regular MUST include a valid TotalForeign amount in service foreign currency invoice
                    if (!line.TotalForeign.HasValue)
                    {
                        // The field text joins the line path and the template, for example
                        // "Lines[0].TotalForeign is required for a foreign currency invoice with
                        // service layout".
                        validationResults.Add(Error(
                            "is required for a foreign currency invoice with service layout",
                            rowIndex,
                            nameof(InvoiceServiceLine.TotalForeign),
                            ValidationErrorCodes.ValueRequired
                        ));
                    }
                }
            }

            return validationResults;

            // Builds a 400-status error whose numeric code is also supplied as a string. The
            // message comes from the error code alone, without a JSON path.
            ValidationResult Error(string template, int idx, string fieldName, ValidationErrorCodes errorCode)
            {
                var errorCodeValue = (int)errorCode;
                var field = $"Lines[{idx}].{fieldName} {template}";

                return new ValidationResult(
                    global::VALNEVIK.AccountRight.API.Core.Base.Error.CreateError(
                        errorCodeValue,
                        message: errorCode.ToMessage(),
                        field: field,
                        severity: Severity.Error,
                        errorCode: errorCodeValue.ToString(),
                        status: "400"));
            }
        }
    }
}
