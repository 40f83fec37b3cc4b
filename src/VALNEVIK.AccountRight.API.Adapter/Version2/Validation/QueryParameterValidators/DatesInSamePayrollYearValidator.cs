/*
 * Requires the StartDate and EndDate query parameters to map to the same payroll year via
 * DateUtility.GetPayrollYear. It returns an InvalidPayrollYear result at Information severity when
 * the years differ. Initialize must be called before Validate. The company file is checked for
 * null, but the year comparison itself uses only the two dates.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class DatesInSamePayrollYearValidator : IQueryParameterWithCompanyFileValidator
    {
        private const string DateIsNotInSamePayrollYearMessage =
            "The Start Date and End Date are not in the same payroll year";

        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private ApiCompanyFile _apiCompanyFile;

        public DatesInSamePayrollYearValidator(IQueryParameterExtractor queryParameterExtractor)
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
                throw new InvalidOperationException($"{nameof(ApiCompanyFile)} needs to be initalized");
            }

            // SetUri comes before both getters so that they read this request's dates.
            _queryParameterExtractor.SetUri(originalRequestUri);

            var startDate = _queryParameterExtractor.GetStartDate();
            var endDate = _queryParameterExtractor.GetEndDate();

            var startDateYear = DateUtility.GetPayrollYear(startDate);

            var endDateYear = DateUtility.GetPayrollYear(endDate);

            // Only the two computed years are compared. Any start and end dates in payroll year Y
            // pass, whereas a range starting in Y and ending in Y+1 fails.
            if (startDateYear != endDateYear)
            {
                return ValidationErrorCodes.InvalidPayrollYear.AsError().WithSeverity(Core.Base.Severity.Information)
                    .WithMessage(DateIsNotInSamePayrollYearMessage).AndDetails("").AsResult();
            }
            return null;
        }

        public bool IsFailFast => false;
    }
}
