/*
 * Rejects a request whose query string lacks either the AsOfDate key or the YearEndAdjust key. It
 * returns a MandatoryQueryParameterErrorCode result at Information severity, or null when both
 * keys are present. Only the presence of the keys is tested; their values are not examined here.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators
{
    public class BalanceSheetRequiredQueryParameterValidator : IQueryParameterValidator
    {
        public const string Message = "AsOfDate and YearEndAdjust are required";

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // The empty NameValueCollection is the fallback passed to Maybe. If that fallback is
            // used, AllKeys is empty and the check below fails.
            var uri = originalRequestUri.Maybe(x => x.ParseQueryString(), new NameValueCollection()).AllKeys.ToList();

            var isValid = uri.Contains("AsOfDate", StringComparer.InvariantCultureIgnoreCase) &&
                          uri.Contains("YearEndAdjust", StringComparer.CurrentCultureIgnoreCase);

            if (isValid)
            {
                return null;
            }
            return ValidationErrorCodes.MandatoryQueryParameterErrorCode.AsError().WithSeverity(Severity.Information).WithMessage(Message)
                .AndDetails("").AsResult();
        }

        public bool IsFailFast => true;
    }
}
