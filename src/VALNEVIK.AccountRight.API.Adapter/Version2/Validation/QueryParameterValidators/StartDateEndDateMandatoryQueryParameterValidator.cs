/*
 * Rejects a request whose query string lacks the StartDate key or the EndDate key. It returns a
 * MandatoryQueryParameterErrorCode result at Information severity, or null when both are present.
 * Only presence is tested, not whether the values parse as dates.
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
    public class StartDateEndDateMandatoryQueryParameterValidator : IQueryParameterValidator
    {
        public const string Message = "StartDate and EndDate are required";

        public ValidationResult Validate(Uri originalRequestUri)
        {
            // If Maybe's empty-collection fallback is used, there are no keys and the check fails.
            // Otherwise key names match regardless of case.
            var uri = originalRequestUri.Maybe(x => x.ParseQueryString(), new NameValueCollection()).AllKeys.ToList();

            var isValid = uri.Contains("StartDate", StringComparer.InvariantCultureIgnoreCase) &&
                          uri.Contains("EndDate", StringComparer.CurrentCultureIgnoreCase);

            if (isValid)
            {
                return null;
            }

            return ValidationErrorCodes.MandatoryQueryParameterErrorCode.AsError()
                .WithSeverity(Severity.Information)
                .WithMessage(Message)
                .AndDetails("")
                .AsResult();
        }

        public bool IsFailFast => true;
    }
}
