/*
 * Checks the AsOfDate query parameter by plugging into DateQueryParameterValidator. The base class
 * points the extractor at the request URI and asks this class for the date through GetAsOfDate.
 * When that date equals DateTime.MinValue, it reports InvalidReportAsOfDate.
 */
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class AsOfDateQueryParameterValidator : DateQueryParameterValidator
    {
        public AsOfDateQueryParameterValidator(IQueryParameterExtractor queryParameterExtractor) : base(queryParameterExtractor)
        { 
        }

        protected override ValidationErrorCodes GetErrorCode()
        {
            return ValidationErrorCodes.InvalidReportAsOfDate;
        }
        
        protected override System.DateTime GetDateToValidate(IQueryParameterExtractor queryParameterExtractor)
        {
            return queryParameterExtractor.GetAsOfDate();
        }
    }
}
