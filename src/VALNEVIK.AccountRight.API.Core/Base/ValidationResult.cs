using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;

namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// One validation failure, carrying the <see cref="Base.Error"/> reported to the API caller.
    /// </summary>
    public class ValidationResult : IValidationResult
    {
        public const string ValidationErrorName = "ValidationError";

        private const string UnknownPropertyName = "<< Unknown Property Name >>";

        /// <summary>
        /// The same failure as another result (its error).
        /// </summary>
        public ValidationResult(ValidationResult result)
            : this((result ?? throw new System.ArgumentNullException(nameof(result))).Error)
        {
        }

        public ValidationResult(Error error)
        {
            error.EnsureArgumentNotNull(nameof(error));
            Error = error;
        }

        public ValidationResult(ValidationErrorCodes errorCode, string propertyName = null)
            : this(Error.CreateError((int)errorCode, ValidationErrorName, errorCode.ToString(), propertyName ?? UnknownPropertyName))
        {
        }

        public ValidationResult(ValidationErrorCodes errorCode, string propertyName, Severity severity)
            : this(errorCode, propertyName, severity, null)
        {
        }

        /// <summary>
        /// An error whose message is the details given.
        /// </summary>
        public ValidationResult(ValidationErrorCodes errorCode, string propertyName, string details)
            : this(errorCode, propertyName, Severity.Error, details)
        {
        }

        public ValidationResult(ValidationErrorCodes errorCode, string propertyName, Severity severity = Severity.Error, string message = null)
            : this(Error.CreateError((int)errorCode, ValidationErrorName, message ?? errorCode.ToMessage(propertyName), propertyName ?? UnknownPropertyName, severity))
        {
        }

        /// <summary>
        /// The same error as its callers name the arguments (ResourceUri: the property's path, OriginalMessage: the message).
        /// </summary>
        public ValidationResult(ValidationErrorCodes errorCode, Severity Severity, string ResourceUri, string OriginalMessage)
            : this(errorCode, ResourceUri, Severity, OriginalMessage)
        {
        }

        /// <summary>
        /// What a translator of business validations returns for a validation that the API does not report: callers drop it.
        /// </summary>
        public static ValidationResult Suppressed { get; } = new ValidationResult(Error.CreateError(0, "Suppressed", "A suppressed validation.", severity: Severity.Information));

        public Error Error { get; }

        public string Name => Error.Name;

        public string Message => Error.Message;

        public override string ToString() => Error.ToString();
    }
}
