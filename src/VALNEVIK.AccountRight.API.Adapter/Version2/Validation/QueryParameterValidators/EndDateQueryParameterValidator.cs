/*
 * Checks the EndDate query parameter through DateQueryParameterValidator. The base class reads the
 * date this class selects with GetEndDate and reports InvalidReportEndDate when it equals
 * DateTime.MinValue.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using System;
using System.Net.Http;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
	public  class EndDateQueryParameterValidator : DateQueryParameterValidator
	{
		public EndDateQueryParameterValidator(IQueryParameterExtractor queryParameterExtractor) : base(queryParameterExtractor)
		{
		}

		protected override ValidationErrorCodes GetErrorCode()
		{
			return ValidationErrorCodes.InvalidReportEndDate;
		}

		protected override DateTime GetDateToValidate(IQueryParameterExtractor queryParameterExtractor)
		{
			return queryParameterExtractor.GetEndDate();
		}
	}
}
