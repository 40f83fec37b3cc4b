/*
 * Fluent helpers for API validation errors: AsError builds an Error from a ValidationErrorCodes
 * value, and each later helper mutates that same Error and returns it, so calls chain and can end
 * in AsResult.
 */
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
	public static partial class FluentExtensions
	{
		public static Error AsError(this ValidationErrorCodes errorCode)
		{
			return new Error
			{
				Name = errorCode.ToString(),
				ErrorCode = (int) errorCode,
				Message = errorCode.ToMessage()
			};
		}

		public static Error WithMessage(this Error error, string message, params object[] args)
		{
		    // Formats first and then delegates to the plain overload, so args fill string.Format
		    // placeholders such as {0}.
		    return error.WithMessage(string.Format(message, args));
		}

	    public static Error WithMessage(this Error error, string message)
		{
			error.Message = message;
			return error;
		}

        public static Error WithFormattedMessage(this Error error, string fullPath)
        {
            // Replaces any earlier Message by casting the stored int ErrorCode back to
            // ValidationErrorCodes and formatting its message with fullPath.
            error.Message = ((ValidationErrorCodes) error.ErrorCode).ToMessage(fullPath);
            return error;
        }

        public static Error AndDetails(this Error error, string propertyName)
		{
			error.AdditionalDetails = propertyName;
			return error;
		}

		public static Error WithSeverity(this Error error, Severity severity)
		{
			error.Severity = severity;
			return error;
		}

		public static ValidationResult AsResult(this Error error)
		{
			return new ValidationResult(error);
		}
	}
}
