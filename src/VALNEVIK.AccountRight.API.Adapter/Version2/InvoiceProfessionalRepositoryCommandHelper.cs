/*
 * Adapts the shared invoice command pipeline to professional invoices, whose lines carry a date
 * and an optional account. Foreign-currency requests are rejected during both post and update
 * validation, so the foreign line-detail checks return nothing. GetSurrogateKeys resolves the
 * account UIDs on the incoming lines and stores them under the "Account" key. MapLine later reads
 * that same key to set each line's account, so key gathering must happen before mapping. New lines
 * come from the base class or, if it returns none, from the sale event service as professional
 * lines.
 */
#region usings

using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceProfessionalRepositoryCommandHelper :
        InvoiceRepositoryCommandHelperBase<InvoiceProfessional, InvoiceProfessionalLine>
    {
        public InvoiceProfessionalRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        protected override InvoiceLayoutType InvoiceType
        {
            get { return InvoiceLayoutType.Professional; }
        }

        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceSupport(InvoiceProfessional apiEntity, ApiCompanyFile apiCompanyFile)
        {
            // This error is built on every call and appended after whatever the base check
            // returns, so every call adds it to the base results. A null base result is treated as
            // empty.
            var foreignCurrencyNotSupportedValidationResult = new ValidationResult(Error.CreateError((int)ValidationErrorCodes.A_foreign_currency_is_not_supported_for_professional_invoices, null, ValidationErrorCodes.A_foreign_currency_is_not_supported_for_professional_invoices.ToMessage(), "A foreign currency is not supported for professional invoices", Severity.Error, 70021.ToString(), "400"));

            return new List<ValidationResult>(base.ValidateForeignInvoiceSupport(apiEntity, apiCompanyFile) ?? Enumerable.Empty<ValidationResult>())
            { foreignCurrencyNotSupportedValidationResult };
        }

        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(IEnumerable<InvoiceProfessionalLine> lines)
        {
            //foreign invoices aren't supported for Professional invoices
            return Enumerable.Empty<ValidationResult>();
        }
        protected override IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<InvoiceProfessionalLine> lines)
        {
            //foreign invoices aren't supported for Professional invoices
            return Enumerable.Empty<ValidationResult>();
        }

        protected override void MapLine(InvoiceProfessionalLine apiLine, ISaleEventFinancialLine huxleyLine, IDictionary<string, IDictionary<System.Guid, ILookup>> surrogateKeys)
        {
            // The shared mapping runs first, and the date and account below are written after it.
            base.MapLine(apiLine, huxleyLine, surrogateKeys);

            // The cast throws if the line is not a professional line. BuildNewLine supplies a
            // professional line when the base returns none.
            var huxehsLine = (ISaleEventProfessionalLine)huxleyLine;
            huxehsLine.Date = apiLine.Date;
            // The "Account" entry must already have been added in GetSurrogateKeys. The inner
            // lookup throws KeyNotFoundException when an account UID was not resolved, and a null
            // account leaves AccountId as the base mapping set it.
            var accountsMap = surrogateKeys["Account"];
            if (!ReferenceEquals(apiLine.Account, null)) huxleyLine.AccountId = accountsMap[apiLine.Account.UID].Id;
        }

        protected override IEnumerable<ValidationResult> ValidateForeignPostRequest(InvoiceProfessional apiEntity)
        {
            var foreignCurrencyNotSupportedValidationResult = new ValidationResult(Error.CreateError((int)ValidationErrorCodes.A_foreign_currency_is_not_supported_for_professional_invoices, null, ValidationErrorCodes.A_foreign_currency_is_not_supported_for_professional_invoices.ToMessage(), "A foreign currency is not supported for professional invoices", Severity.Error, 70021.ToString(), "400"));
            // The base rules are not consulted, so posting yields exactly this one error.
            return new[] { foreignCurrencyNotSupportedValidationResult };
        }

        protected override IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<InvoiceProfessionalLine> invoiceLines)
        {
            return new List<ValidationResult>(); //no validations needed for foreign lines
        }

        protected override ISaleEventLineBase BuildNewLine(InvoiceProfessionalLine apiLine, ISaleEventService huxleyAggregateService)
        {
            // The base line is used when present, and only a null result falls back to a fresh
            // professional line from the service.
            var huxleyLine = base.BuildNewLine(apiLine, huxleyAggregateService) ??
                             huxleyAggregateService.GetNewProfessionalLine();

            return huxleyLine;
        }

        protected override IDictionary<string, IDictionary<System.Guid, ILookup>> GetSurrogateKeys(ApiCompanyFile companyFile,
            System.Tuple<InvoiceProfessionalLine, ISaleEventLineBase>[] linesMap)
        {
            var surrogateKeys = base.GetSurrogateKeys(companyFile, linesMap);

            // Only lines that name an account contribute their UID, so an invoice whose lines have
            // no accounts passes an empty array.
            var accountsKeysMap = this.CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                linesMap
                    .Where(t => !ReferenceEquals(t.Item1.Account, null))
                    .Select(t => t.Item1.Account.UID).ToArray());

            // Add throws ArgumentException if the base dictionary already holds an "Account" key.
            surrogateKeys.Add("Account", accountsKeysMap);
            return surrogateKeys;
        }

        protected override IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(
            IDictionary<string, IDictionary<System.Guid, ILookup>> surrogateKeys, IEnumerable<InvoiceProfessionalLine> linesMap)
        {
            var baseValidationResults = base.ValidateSurrogateKeysExistence(surrogateKeys, linesMap);

            var validationResults = Enumerable.Empty<ValidationResult>();
            validationResults = validationResults.Concat(linesMap.SelectMany(
                (line, i) =>
                {
                    return Enumerable.Empty<ValidationResult>();

                }
            ));

            // ToList materializes the combined results, so the base checks run here rather than
            // each time the caller enumerates.
            return baseValidationResults
                .Concat(validationResults)
                .ToList();
        }
    }
}
