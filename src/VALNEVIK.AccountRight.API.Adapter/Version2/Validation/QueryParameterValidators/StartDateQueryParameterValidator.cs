/*
 * Checks the StartDate query parameter through DateQueryParameterValidator. The base class sets
 * the URI, reads the date this class picks with GetStartDate, and returns InvalidReportStartDate
 * when that date equals DateTime.MinValue.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class StartDateQueryParameterValidator : DateQueryParameterValidator
    {
        public StartDateQueryParameterValidator(IQueryParameterExtractor queryParameterExtractor) : base(queryParameterExtractor)
        {
        }

        protected override ValidationErrorCodes GetErrorCode()
        {
            return ValidationErrorCodes.InvalidReportStartDate;
        }
        
        protected override DateTime GetDateToValidate(IQueryParameterExtractor queryParameterExtractor)
        {
            return queryParameterExtractor.GetStartDate();
        }
    }
}
