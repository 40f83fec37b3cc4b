/*
 * Requires the StartDate and EndDate query parameters to fall in the same financial year of the
 * company file. Initialize must supply the ApiCompanyFile first. Validate reads both dates through
 * the extractor and maps each one to a financial year with DateUtility.GetFinancialYearAndPeriod,
 * using the file's LastFiscalMonth and CurrentFiscalYear. Differing years give an
 * InvalidFinancialYear result at Information severity.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class DatesInSameFinancialYearValidator : IQueryParameterWithCompanyFileValidator
    {
        private const string DatesInDifferentFinancialYearMessage =
            "The Start Date and End Date are not in the same financial year";

        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private ApiCompanyFile _apiCompanyFile;

        public DatesInSameFinancialYearValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public void Initialize(ApiCompanyFile apiCompanyFile)
        {
            _apiCompanyFile = apiCompanyFile;
        }

        public Core.Base.ValidationResult Validate(Uri originalRequestUri)
        {
            if (_apiCompanyFile == null)
            {
                // Throws here rather than dereferencing a null company file when Initialize was
                // skipped.
                throw new InvalidOperationException($"{nameof(ApiCompanyFile)} needs to be initalized");
            }

            _queryParameterExtractor.SetUri(originalRequestUri);

            var startDate = _queryParameterExtractor.GetStartDate();
            var endDate = _queryParameterExtractor.GetEndDate();

            // The fiscal settings are read once and passed to both calls below, so the two years
            // are computed on the same basis.
            var accountingProperties = _apiCompanyFile.CompanyFile.AccountingProperties;
            var currentFiscalYear = accountingProperties.CurrentFiscalYear;
            var lastFiscalMonth = accountingProperties.LastFiscalMonth;

            int startDateFinancialYear;
            int endDateFinancialYear;
            // periodDummy receives the period from both calls and is then ignored, since only the
            // financial years take part in the comparison.
            int periodDummy;
            DateUtility.GetFinancialYearAndPeriod(startDate, false, lastFiscalMonth, currentFiscalYear,
                out startDateFinancialYear,
                out periodDummy);

            DateUtility.GetFinancialYearAndPeriod(endDate, false, lastFiscalMonth, currentFiscalYear,
                out endDateFinancialYear,
                out periodDummy);

            // Only the year numbers are compared, so two dates in different periods of one
            // financial year pass, while a range that crosses into the next financial year fails.
            if (endDateFinancialYear != startDateFinancialYear)
            {
                return
                    ValidationErrorCodes.InvalidFinancialYear.AsError().WithSeverity(Core.Base.Severity.Information)
                        .WithMessage(DatesInDifferentFinancialYearMessage)
                        .AndDetails("")
                        .AsResult();
            }

            return null;
        }

        public bool IsFailFast => false;
    }
}
