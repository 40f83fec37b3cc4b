namespace VALNEVIK.AccountRight.API.Core.Base
{
    /// <summary>
    /// An error reported to the API caller: a numeric code, a name, a message and details such as the property at fault.
    /// </summary>
    public class Error
    {
        public int ErrorCode { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public string AdditionalDetails { get; set; }

        public Severity Severity { get; set; }

        /// <summary>
        /// The error code as the code that raised the error names it (its number or its name).
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// What went wrong, for the log rather than the caller.
        /// </summary>
        public string TechnicalMessage { get; set; }

        /// <summary>
        /// The HTTP status the API answers the error with, when the code that raised it names one.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The error of a validation code, with its message and details.
        /// </summary>
        public static Error CreateError(ValidationErrorCodes code, string name, string message, string additionalDetails)
        {
            return CreateError((int)code, name, message, additionalDetails, Severity.Error, ((int)code).ToString(), null, null, null, "400");
        }

        public static Error CreateError(int code, string name = null, string message = null, string additionalDetails = null,
            Severity severity = Severity.Error, string errorCode = null, string technicalMessage = null, string field = null, string status = null, string httpStatusCode = null, string target = null)
        {
            return new Error
            {
                ErrorCode = code,
                Name = name,
                Message = message,
                AdditionalDetails = additionalDetails ?? field ?? target,
                Status = status ?? httpStatusCode,
                Severity = severity,
                Code = errorCode ?? code.ToString(),
                TechnicalMessage = technicalMessage
            };
        }

        /// <summary>
        /// An error of the code with its message and a longer one (the details: the value at fault), its severity, code and the
        /// HTTP status it comes back with (the correlation of the request's failure).
        /// </summary>
        public static Error CreateError(int code, string message, string longMessage, Severity severity, string errorCode, string correlationId)
        {
            return CreateError(code, message: message, additionalDetails: longMessage, severity: severity, errorCode: errorCode, httpStatusCode: correlationId);
        }

        // The two below take the code as a long, so that a call the overload above fits keeps binding to it.

        /// <summary>
        /// An error of the code with its message, the property at fault and a link to the code's help (its number).
        /// </summary>
        public static Error CreateError(long code, string message, string field, string helpLink)
        {
            return CreateError((int)code, message: message, field: field, errorCode: helpLink);
        }

        /// <summary>
        /// An error of the number with its message, the property at fault, the code as the caller names it and the HTTP status.
        /// </summary>
        public static Error CreateError(long number, string message, string propertyName, string code, string httpStatus)
        {
            return CreateError((int)number, message: message, field: propertyName, errorCode: code, httpStatusCode: httpStatus);
        }

        /// <summary>
        /// The error of a validation code with its message and the path of the value at fault (entityIdentifier).
        /// </summary>
        public static Error CreateAPIError(ValidationErrorCodes code, string name, string entityIdentifier = null, string message = null,
            Severity severity = Severity.Error, string debugDetails = null, string errorCode = null)
        {
            return CreateError((int)code, name, message, entityIdentifier, severity, errorCode, debugDetails);
        }

        /// <summary>
        /// An error of the validation code: its name, the message (the code's own when none is given) and the JSON path at fault.
        /// </summary>
        public static Error CreateError(ValidationErrorCodes code, string message = null, string jsonPath = null, Severity severity = Severity.Error)
        {
            return CreateError((int)code, code.ToString(), message ?? code.ToMessage(jsonPath), jsonPath, severity, code.ToString());
        }

        public override string ToString()
        {
            var text = $"{ErrorCode} {Name}: {Message}";
            return string.IsNullOrEmpty(AdditionalDetails) ? text : $"{text} ({AdditionalDetails})";
        }
    }
}
