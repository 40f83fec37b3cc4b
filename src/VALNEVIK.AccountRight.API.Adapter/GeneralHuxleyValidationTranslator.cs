/*
 * Translates Huxley validation results into API ValidationResults. A few Huxley codes map to
 * dedicated API codes. Every other code goes through a generic path that builds an Error from the
 * code name, the property, the business object's type and the severity. Severity is mapped by two
 * switches that accept only HardFail and Warning.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationErrorCodes = VALNEVIK.AccountRight.API.Core.Base.ValidationErrorCodes;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.AccountRight.API.Adapter
{
    public static class GeneralHuxleyValidationTranslator
    {
        /// <summary>
        /// Error names used by the generic path, chosen by severity.
        /// </summary>
        public static string HuxleyValidationErrorName = "ValidationError";
        public static string HuxleyValidationWarningName = "ValidationWarning";

        public static ValidationResult Translate(Huxley.API.Core.Validation.IValidationResult result)
        {
            // Overload for callers that have no API entity.
            return Translate<object>(result, null);
        }

        public static ValidationResult Translate<T>(Huxley.API.Core.Validation.IValidationResult result, T apiEntity)
        {
            // Codes are compared as ints against HuxleyValidationErrorCode; this code yields
            // ApprovableTimeExceptionIdRequired with an empty message.
            if ((int)result.Code == (int)HuxleyValidationErrorCode.ApprovableTimeException)
            {
                return new ValidationResult(ValidationErrorCodes.ApprovableTimeExceptionIdRequired, string.Empty);
            }

            if ((int)result.Code == (int)HuxleyValidationErrorCode.StringLengthExceeded)
            {
                // Parameters is cast to object[]; its first element is shown as the maximum length
                // in the message.
                return CreateStringLengthExceededValidationResult(result.PropertyName, (object[])result.Parameters);
            }

            // Only a business object whose exact type is SaleEventFreightLine gets the dedicated
            // code, because GetType equality excludes subclasses; other objects take the generic
            // path.
            if ((HuxleyValidationErrorCode)result.Code == HuxleyValidationErrorCode.UnpaidBalanceShippingCharge &&
                result.BusinessObject.GetType() == typeof(SaleEventFreightLine))
            {
                return new ValidationResult(ValidationErrorCodes.UnpaidBalanceShippingCharge, string.Empty);
            }

            // Generic path. Name is ValidationError or ValidationWarning, the message is the
            // Huxley code's name, and the details combine property and type, for example Amount on
            // a SaleEventFreightLine gives "Amount:(SaleEventFreightLine)". Severities other than
            // HardFail and Warning throw NotSupportedException here.
            return new ValidationResult(
                Error.CreateError(
                    (int)result.Code,
                    result.Severity.GetGenericValidationName(),
                    result.Code.ToString(),
                    $"{result.PropertyName}:({result.BusinessObject.Maybe(m => m.GetType().Name, string.Empty)})",
                    result.Severity.TranslateToApiSeverity()));
        }

        public static ValidationResult CreateStringLengthExceededValidationResult(string propertyName, params object[] parameters)
        {
            var errorMessage = "";
            if (!string.IsNullOrEmpty(propertyName))
            {
                // For example, "Name" with parameters [30] gives "Maximum allowed characters for
                // Name is 30", and no parameters gives "Name exceeded the maximum allowed length".
                // A null or empty property name leaves the message empty.
                errorMessage = parameters.Any()
                    ? $"Maximum allowed characters for {propertyName} is {parameters[0]}"
                    : $"{propertyName} exceeded the maximum allowed length";
            }

            return new ValidationResult(
                Error.CreateError(
                    (int)ValidationErrorCodes.StringLengthExceeded,
                    ValidationErrorCodes.StringLengthExceeded.ToString(),
                    errorMessage,
                    propertyName,
                    Core.Base.Severity.Error));
        }

        /// <summary>
        /// HardFail maps to Error and Warning to Warning; any other severity throws
        /// NotSupportedException.
        /// </summary>
        public static Core.Base.Severity TranslateToApiSeverity(this Huxley.API.Core.Validation.Severity huxleySeverity)
        {
            switch (huxleySeverity)
            {
                case Huxley.API.Core.Validation.Severity.HardFail:
                    return Core.Base.Severity.Error;
                case Huxley.API.Core.Validation.Severity.Warning:
                    return Core.Base.Severity.Warning;
                default:
                    throw new System.NotSupportedException();
            }
        }

        private static string GetGenericValidationName(this Huxley.API.Core.Validation.Severity huxleySeverity)
        {
            switch (huxleySeverity)
            {
                case Huxley.API.Core.Validation.Severity.HardFail:
                    return HuxleyValidationErrorName;
                case Huxley.API.Core.Validation.Severity.Warning:
                    return HuxleyValidationWarningName;
                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
