/*
 * Rejects a request whose StartDate query parameter falls before the company file's conversion
 * date, returning an InvalidQueryParameter result at Information severity. Initialize must store
 * the ApiCompanyFile first, because Validate dereferences it without a null check. Validate then
 * points the extractor at the request URI and compares StartDate with
 * AccountingProperties.ConvertDate.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    using VALNEVIK.AccountRight.API.Core.Base;

    public class PreconversionDateValidator : IQueryParameterWithCompanyFileValidator
    {
        private const string Message = "Date is before the conversion period";
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private ApiCompanyFile apiCompanyFile;

        public PreconversionDateValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // SetUri must run before GetStartDate so the getter reads this request rather than
            // whatever URI the extractor last held.
            _queryParameterExtractor.SetUri(originalRequestUri);

            var accountingProperties = apiCompanyFile.CompanyFile.AccountingProperties;

            var startDate = _queryParameterExtractor.GetStartDate();
            var convertDate = accountingProperties.ConvertDate;
            // The comparison is strict: a StartDate equal to ConvertDate passes, and one a day
            // earlier fails. EndDate is not consulted.
            if (startDate < convertDate)
            {
                return
                    new ValidationResult(ValidationErrorCodes.InvalidQueryParameter, ResourceUri: "",
                        Severity: Severity.Information, OriginalMessage: Message);
            }

            return null;
        }

        public bool IsFailFast
        {
            get { return false; }
        }

        public void Initialize(ApiCompanyFile apiCompanyFile)
        {
            this.apiCompanyFile = apiCompanyFile;
        }
    }
}
