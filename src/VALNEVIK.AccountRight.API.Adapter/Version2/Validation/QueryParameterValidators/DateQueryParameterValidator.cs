/*
 * Serves as the base class for single-date query validators. Validate points the extractor at the
 * request URI and asks the subclass which date to read through GetDateToValidate. If that date
 * equals DateTime.MinValue, it returns the subclass's GetErrorCode wrapped as an
 * Information-severity result with the format message; any other date passes with null.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public abstract class DateQueryParameterValidator : IQueryParameterValidator
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;

        public const string Message = "Date should be valid and in yyyy-mm-dd format";

        public ValidationResult Validate(Uri originalRequestUri)
        {
            _queryParameterExtractor.SetUri(originalRequestUri);

            // DateTime.MinValue is the only value rejected here. The subclass receives the
            // extractor only after SetUri has run.
            if (GetDateToValidate(_queryParameterExtractor).Equals(DateTime.MinValue))
            {
                return GetErrorCode().AsError().WithSeverity(Severity.Information).WithMessage(Message)
                    .AndDetails("").AsResult();
            }

            return null;
        }

        public bool IsFailFast => true;

        protected abstract ValidationErrorCodes GetErrorCode();
        protected abstract DateTime GetDateToValidate(IQueryParameterExtractor queryParameterExtractor);

        protected DateQueryParameterValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }
    }
}
