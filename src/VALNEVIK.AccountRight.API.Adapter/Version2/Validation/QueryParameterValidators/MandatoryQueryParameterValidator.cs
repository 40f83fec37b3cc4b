/*
 * Rejects a request unless its query string has all four keys: StartDate, EndDate, ReportingBasis
 * and YearEndAdjust. It returns a MandatoryQueryParameterErrorCode result at Information severity
 * when any key is absent, and null otherwise. Only key presence is tested; values are not examined
 * here.
 */
using System;
using VALNEVIK.AccountRight.API.Core.Base;
using System.Linq;
using System.Net.Http;
using System.Collections.Specialized;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class MandatoryQueryParameterValidator : IQueryParameterValidator
    {
        public const string Message = "StartDate, EndDate, ReportingBasis and YearEndAdjust are required";

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // If Maybe's empty-collection fallback is used, AllKeys is empty and validation fails.
            var uri = originalRequestUri.Maybe(x => x.ParseQueryString(), new NameValueCollection()).AllKeys.ToList();
            // Key names match regardless of case, so a query carrying enddate instead of EndDate
            // still counts as having that key.
            var isValid  = uri.Contains("StartDate", StringComparer.InvariantCultureIgnoreCase) &&
                          uri.Contains("EndDate", StringComparer.CurrentCultureIgnoreCase) &&
                          uri.Contains("ReportingBasis", StringComparer.CurrentCultureIgnoreCase) &&
                          uri.Contains("YearEndAdjust", StringComparer.CurrentCultureIgnoreCase);
            if (isValid)
            {
                return null;
            }
            return ValidationErrorCodes.MandatoryQueryParameterErrorCode.AsError().WithSeverity(Severity.Information).WithMessage(Message).AndDetails("").AsResult();
        }

        public bool IsFailFast
        {
            get { return true; }
        }
    }
}
