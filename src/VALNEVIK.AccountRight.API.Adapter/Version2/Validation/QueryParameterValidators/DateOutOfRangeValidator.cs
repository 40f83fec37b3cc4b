/*
 * Checks that the StartDate query parameter is on or before EndDate, as decided by
 * DateUtility.IsOnOrBefore. Otherwise it returns an InvalidReportDateRange result at Information
 * severity. Validate first points the extractor at the request URI so that both getters read this
 * request.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.Huxley.Utilities;
using System;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
	public class DateOutOfRangeValidator : IQueryParameterValidator
	{
		private readonly IQueryParameterExtractor _queryParameterExtractor;

		public DateOutOfRangeValidator(IQueryParameterExtractor queryParameterExtractor)
		{
			_queryParameterExtractor = queryParameterExtractor;
		}

		public const string Message = "'StartDate' should be prior to OR same as 'EndDate'";
		public ValidationResult Validate(Uri originalRequestUri)
		{
			_queryParameterExtractor.SetUri(originalRequestUri);

			var startDate = _queryParameterExtractor.GetStartDate();
			var endDate = _queryParameterExtractor.GetEndDate();

			// The error is returned whenever IsOnOrBefore(startDate, endDate) is false. The
			// argument order matters, with the start date first.
			if (!DateUtility.IsOnOrBefore(startDate, endDate))
			{
				return ValidationErrorCodes.InvalidReportDateRange.AsError().WithSeverity(Severity.Information)
					.WithMessage(Message).AndDetails("").AsResult();
			}

			return null;
		}

		public bool IsFailFast => false;
	}
}
