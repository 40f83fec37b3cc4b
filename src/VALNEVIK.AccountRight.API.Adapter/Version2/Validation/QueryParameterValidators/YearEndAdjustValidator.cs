/*
 * Accepts the YearEndAdjust query parameter only if the extractor can read it. Validate sets the
 * request URI and calls GetYearEndAdjust just to see whether it throws, discarding the value.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using System;
using System.Net.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class YearEndAdjustValidator : IQueryParameterValidator
    {
        public const string Message = "YearEndAdjust must be either true or false";
        private readonly IQueryParameterExtractor _queryParameterExtractor;

        public YearEndAdjustValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            try
            {
                _queryParameterExtractor.SetUri(originalRequestUri);
                // Only a FormatException is turned into a YearEndAdjustInvalidErrorCode result at
                // Information severity. Any other exception from SetUri or GetYearEndAdjust
                // propagates.
                _queryParameterExtractor.GetYearEndAdjust();
            }
            catch (FormatException)
            {
                return ValidationErrorCodes.YearEndAdjustInvalidErrorCode.AsError().WithSeverity(Severity.Information).WithMessage(Message).AndDetails("").AsResult();
            }
            return null;
        }

        public bool IsFailFast
        {
            get { return false; }
        }
    }
}
