/*
 * Rejects a report request whose AsOfDate falls before the company file's conversion date.
 * Initialize stores the ApiCompanyFile, which Validate dereferences without a null check, so
 * Initialize must come first. Validate then points the extractor at the request URI, reads
 * AsOfDate and compares it with AccountingProperties.ConvertDate.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    using VALNEVIK.AccountRight.API.Core.Base;

    public class DateBeforeConversionValidator : IQueryParameterWithCompanyFileValidator
    {
        private const string Message = "AsOfDate is before the conversion period";
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private ApiCompanyFile apiCompanyFile;

        public DateBeforeConversionValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // SetUri must precede GetAsOfDate, because the getter reads from whatever URI the
            // extractor last received.
            _queryParameterExtractor.SetUri(originalRequestUri);

            var accountingProperties = apiCompanyFile.CompanyFile.AccountingProperties;

            var asOfDate = _queryParameterExtractor.GetAsOfDate();
            var convertDate = accountingProperties.ConvertDate;
            // The comparison is strict: an AsOfDate equal to ConvertDate passes, and one a day
            // earlier returns InvalidQueryParameter at Information severity.
            if (asOfDate < convertDate)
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
