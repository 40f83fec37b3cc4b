/*
 * Requires the StartDate query parameter to fall in the company file's current payroll year or the
 * year before it. Initialize must supply the ApiCompanyFile first. Validate checks that, points
 * the extractor at the request URI, and turns StartDate into a payroll year with
 * DateUtility.GetPayrollYear. It then compares that year with the current year from the payroll
 * settings service. EndDate is not read here.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class DatesInCurrentAndPreviousPayrollYearValidator : IQueryParameterWithCompanyFileValidator
    {
        private const string DateIsNotInCurrentOrPreviousPayrollYearMessage =
            "The date range is not in the current or previous payroll year";

        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private ApiCompanyFile _apiCompanyFile;

        public DatesInCurrentAndPreviousPayrollYearValidator(IQueryParameterExtractor queryParameterExtractor)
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
                // Guards the Initialize-before-Validate order with an InvalidOperationException
                // rather than a null reference.
                throw new InvalidOperationException($"{nameof(ApiCompanyFile)} needs to be initalized");
            }

            _queryParameterExtractor.SetUri(originalRequestUri);

            var startDateYear = DateUtility.GetPayrollYear(_queryParameterExtractor.GetStartDate());

            // A payroll settings service is requested from the company file on each call. If Maybe
            // falls back, the payroll year of DateUtility.TodayForServices() is used as the
            // current year.
            var currentPayrollYear = _apiCompanyFile.CreateService<IPayrollSettingsService>().GetPayrollSettings()
                .Maybe(t => t.CurrentYear, DateUtility.GetPayrollYear(DateUtility.TodayForServices()));
            var previousPayrollYear = currentPayrollYear - 1;

            // Only two years pass. With a current year Y, a start date in payroll year Y-1 or Y is
            // accepted, while Y-2 or Y+1 returns DateNotInCurrentOrPreviousPayrollYear.
            if (startDateYear < previousPayrollYear || startDateYear > currentPayrollYear)
            {
                return
                    ValidationErrorCodes.DateNotInCurrentOrPreviousPayrollYear.AsError()
                        .WithSeverity(Core.Base.Severity.Information)
                        .WithMessage(DateIsNotInCurrentOrPreviousPayrollYearMessage)
                        .AndDetails("")
                        .AsResult();
            }

            return null;
        }

        public bool IsFailFast => false;
    }
}
