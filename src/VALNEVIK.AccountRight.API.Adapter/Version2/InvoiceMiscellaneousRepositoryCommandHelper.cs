/*
 * Specialises invoice create and update commands for miscellaneous invoices, whose lines each post
 * to an account chosen by the caller. GetSurrogateKeys resolves the account UIDs on the request
 * lines and stores them under the "Account" key. ValidateSurrogateKeysExistence and MapLine both
 * read that entry, so it must be added before either one runs. Foreign currency is rejected at
 * both the post and the support check. The line-detail checks are left empty for this invoice
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.Lines;
using ISaleEventService = VALNEVIK.Huxley.API.Services.Accounting.ISaleEventService;
using IApiRequestLogWriter = VALNEVIK.AccountRight.API.Core.Utilities.Extensions.IApiRequestLogWriter;

using IDictionaryOfSurrogateKeys = System.Collections.Generic.IDictionary
            <string, System.Collections.Generic.IDictionary<System.Guid, VALNEVIK.AccountRight.API.Adapter.Common.ILookup>>;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class InvoiceMiscellaneousRepositoryCommandHelper :
        InvoiceRepositoryCommandHelperBase<InvoiceMiscellaneous, InvoiceMiscellaneousLine>
    {
        public InvoiceMiscellaneousRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext) : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// The base maps the shared line fields first, and this override only adds the ledger
        /// account. A line with no Account keeps whatever AccountId the base left on it.
        /// </summary>
        protected override void MapLine(InvoiceMiscellaneousLine apiLine, ISaleEventFinancialLine huxleyLine, IDictionaryOfSurrogateKeys surrogateKeys)
        {
            base.MapLine(apiLine, huxleyLine, surrogateKeys);
            // Throws if GetSurrogateKeys did not add the "Account" entry.
            var accountsMap = surrogateKeys["Account"];
            if (apiLine.Account != null)
                huxleyLine.AccountId = accountsMap[apiLine.Account.UID].Id;
        }

        /// <summary>
        /// Every foreign-currency post of a miscellaneous invoice produces exactly this one error,
        /// whatever the invoice contains.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignPostRequest(InvoiceMiscellaneous apiEntity)
        {
            var result = new ValidationResult(Error.CreateError((int)ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc, null,
                ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc.ToMessage(null),
                "A foreign currency is not supported for miscellaneous invoices", Severity.Error,
                ((int)ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc).ToString(), "400"));
            return new[] { result };
        }

        /// <summary>
        /// Adds no line-level foreign checks. The request-level check above already returns the
        /// error.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateLinesForForeignPostRequest(IEnumerable<InvoiceMiscellaneousLine> invoiceLines)
        {
            return new List<ValidationResult>();
        }

        protected override ISaleEventLineBase BuildNewLine(InvoiceMiscellaneousLine apiLine, ISaleEventService huxleyAggregateService)
        {
            // Uses the base's line when it builds one. When the base returns null, the line is a
            // miscellaneous line from the service.
            return base.BuildNewLine(apiLine, huxleyAggregateService) ?? huxleyAggregateService.GetNewMiscellaneousLine();
        }

        /// <summary>
        /// Extends the base key map with account keys.
        /// </summary>
        protected override IDictionaryOfSurrogateKeys GetSurrogateKeys(ApiCompanyFile companyFile, Tuple<InvoiceMiscellaneousLine, ISaleEventLineBase>[] linesMap)
        {
            var surrogateKeys = base.GetSurrogateKeys(companyFile, linesMap);
            // Only lines that carry an Account contribute UIDs. For example, with three lines
            // where one has no account, two UIDs are looked up.
            var accountsMap = CommandContext.SurrogateKeyHelper.GetAccountsKeysMap(companyFile,
                linesMap.Where(t => t.Item1.Account != null).Select(t => t.Item1.Account.UID).ToArray());
            surrogateKeys.Add("Account", accountsMap);
            return surrogateKeys;
        }

        protected override InvoiceLayoutType InvoiceType
        {
            get { return InvoiceLayoutType.MiscellaneousInvoice; }
        }

        /// <summary>
        /// Copies the base results, treating a null result as empty, then appends the
        /// foreign-currency error. The returned list therefore always holds at least one error.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceSupport(InvoiceMiscellaneous apiEntity, Common.ApiCompanyFile apiCompanyFile)
        {
            var list = new List<ValidationResult>(base.ValidateForeignInvoiceSupport(apiEntity, apiCompanyFile) ?? Enumerable.Empty<ValidationResult>());
            list.Add(new ValidationResult(Error.CreateError((int)ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc, null,
                ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc.ToMessage(null),
                "A foreign currency is not supported for miscellaneous invoices", Severity.Error,
                ((int)ValidationErrorCodes.ForeignCurrencyNotSupportedForMisc).ToString(), "400")));
            return list;
        }

        /// <summary>
        /// Miscellaneous lines add no detail checks on update, for foreign or local invoices.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateForeignInvoiceUpdateLineDetails(IEnumerable<InvoiceMiscellaneousLine> lines)
        {
            return Enumerable.Empty<ValidationResult>();
        }

        protected override IEnumerable<ValidationResult> ValidateLocalInvoiceUpdateLineDetails(IEnumerable<InvoiceMiscellaneousLine> lines)
        {
            return Enumerable.Empty<ValidationResult>();
        }

        /// <summary>
        /// Appends account-existence errors to the base's surrogate-key errors. The list is
        /// materialised, so callers enumerate it only once.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateSurrogateKeysExistence(IDictionaryOfSurrogateKeys surrogateKeys, IEnumerable<InvoiceMiscellaneousLine> linesMap)
        {
            var specificValidationResults = base.ValidateSurrogateKeysExistence(surrogateKeys, linesMap);
            var missingAccounts = Enumerable.Empty<ValidationResult>();
            missingAccounts = missingAccounts.Concat(
                linesMap.SelectMany((l, i) => ValidateSurrogateKey(surrogateKeys["Account"], l.Account, i + 1)));
            return specificValidationResults.Concat(missingAccounts).ToList();
        }
    }
}
