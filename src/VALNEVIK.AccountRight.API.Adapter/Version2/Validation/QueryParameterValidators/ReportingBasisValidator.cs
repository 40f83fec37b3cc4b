/*
 * Accepts the ReportingBasis query parameter only if the extractor can read it. Validate sets the
 * request URI and calls GetReportingBasis purely to see whether it throws, discarding the value.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class ReportingBasisValidator : IQueryParameterValidator
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        public const string ErrorMessage = "ReportingBasis should be Accrual or Cash";

        public ReportingBasisValidator(IQueryParameterExtractor queryParameterExtractor)
        {
            _queryParameterExtractor = queryParameterExtractor;
        }

        public ValidationResult Validate(Uri originalRequestUri)
        {
            try
            {
                _queryParameterExtractor.SetUri(originalRequestUri);
                // An ArgumentException from either call, including subclasses such as
                // ArgumentNullException, becomes a ReportingBasisInvalidErrorCode result. Any
                // other exception type propagates to the caller.
                _queryParameterExtractor.GetReportingBasis();
            }
            catch (ArgumentException)
            {
                return ValidationErrorCodes.ReportingBasisInvalidErrorCode.AsError().WithSeverity(Severity.Information).WithMessage(ErrorMessage).AndDetails("").AsResult();
            }

            return null;
        }

        public bool IsFailFast
        {
            get { return false; }
        }
    }
}
