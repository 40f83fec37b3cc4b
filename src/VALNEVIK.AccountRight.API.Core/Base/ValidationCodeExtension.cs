namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// Fluent building of errors and validation results from validation error codes.
    /// </summary>
    public static class ValidationCodeExtension
    {
        public static Error AsError(this ValidationErrorCodes errorCode)
        {
            return Error.CreateError((int)errorCode, errorCode.ToString(), errorCode.ToString());
        }

        public static Error WithMessage(this Error error, string message)
        {
            error.Message = message;
            return error;
        }

        public static Error AndDetails(this Error error, string details)
        {
            error.AdditionalDetails = details;
            return error;
        }

        public static ValidationResult AsResult(this Error error)
        {
            return new ValidationResult(error);
        }
    }
}
