using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using Huxley.API.Entities;
    using Huxley.API.Services.Accounting;

    public partial class GeneralJournalRepositoryCommandHelper
    {
        /// <summary>
        /// Validates the journal, then maps it onto the event: its header, its lines (kept by RowID, new ones made by the
        /// service) and each line's tax.
        /// </summary>
        public override IGeneralAccountingEvent MapApiEntityToHuxleyAggregate(
            ApiCompanyFile companyFile,
            Contracts.GeneralJournal apiEntity,
            IGeneralAccountingEvent huxleyAggregate,
            params object[] args)
        {
            _data = new DependantData(companyFile, CommandContext, apiEntity);
            // Built per call before validation and tax mapping, so both read this company file's
            // tax codes.
            TaxCodeLookup = new TaxCodeLookup(companyFile);

            // All checks run before anything is mapped onto the aggregate, and a failure throws
            // every result at once.
            var validationResults = Validate(apiEntity, huxleyAggregate);
            if (validationResults.Any())
            {
                throw new ValidationException(validationResults);
            }

            var service = companyFile.CreateService<IGeneralAccountingServiceLocalTax>();
            MapParent(apiEntity, huxleyAggregate);
            var linesMap = PrepareForMapLines(apiEntity, service, huxleyAggregate);
            MapLines(apiEntity, linesMap, huxleyAggregate);
            // Runs last, reusing the map from PrepareForMapLines, so tax goes onto lines MapLines
            // has already filled.
            SetTaxOnLine(apiEntity, service, linesMap, huxleyAggregate, TaxCodeLookup.TaxCodes);

            return huxleyAggregate;
        }

        /// <summary>
        /// A line's tax code, when it names one, must be one of the company file's.
        /// </summary>
        private IEnumerable<ValidationResult> ValidateTaxCode(Contracts.GeneralJournalLine line, int index)
        {
            // A line without a tax code passes; only a named code the lookup cannot find fails.
            if (line.TaxCode != null && TaxCodeLookup.GetTaxCode(line.TaxCode.UID) == null)
            {
                // Index 2 gives "Lines[2].TaxCode.UID".
                yield return new ValidationResult(ValidationErrorCodes.TaxCodeNotFound, $"Lines[{index}].TaxCode.UID");
            }
        }

        /// <summary>
        /// Every line names its account.
        /// </summary>
        private static IEnumerable<ValidationResult> ValidateRequired(Contracts.GeneralJournalLine line, int index)
        {
            if (line.Account == null)
            {
                yield return new ValidationResult(ValidationErrorCodes.RequiredField, $"Lines[{index}].Account");
            }
        }
    }
}
