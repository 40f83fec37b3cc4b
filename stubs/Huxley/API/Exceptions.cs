// Stand-in for Huxley's API exceptions (validation included) and the exception and validation codes that the adapter catches and translates.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API
{
    public enum ExceptionCode
    {
        huxleyError_None = 0,
        huxleyError_DataChangedConflict,
        huxleyError_NotValidLayoutAmount,
        huxleyError_RecordNotFound,
        huxleyError_Security,
        huxleyError_SessionTimeout
    }

    /// <summary>The application-level names of exception codes.</summary>
    public static class HuxleyApplicationExceptionCode
    {
        public const ExceptionCode ValidationErrorDataChanged = ExceptionCode.huxleyError_DataChangedConflict;
    }

    public class HuxleyException : Exception
    {
        public HuxleyException(ExceptionCode exceptionCode, string message)
            : base(message)
        {
            ExceptionCode = exceptionCode;
        }

        public ExceptionCode ExceptionCode { get; }
    }

    /// <summary>Raised by a Huxley service that cannot do what it is asked (the forms service: code 50045 for an unknown template).</summary>
    public class HuxleyServiceException : HuxleyException
    {
        public HuxleyServiceException(ExceptionCode exceptionCode, string message)
            : base(exceptionCode, message)
        {
        }
    }

    /// <summary>Raised when the company file data cannot be read or written as asked.</summary>
    public class HuxleyDataException : HuxleyException
    {
        public HuxleyDataException(ExceptionCode exceptionCode, string message)
            : base(exceptionCode, message)
        {
        }
    }

    /// <summary>Raised when a record was changed or deleted by someone else since it was read (stale ChangeCtr).</summary>
    public class HuxleyDataChangedConflictException : HuxleyDataException
    {
        public HuxleyDataChangedConflictException(string message)
            : base(ExceptionCode.huxleyError_DataChangedConflict, message)
        {
        }
    }

    /// <summary>Raised when a record that was just saved or asked for cannot be found.</summary>
    public class HuxleyDataNotFoundException : HuxleyDataException
    {
        public HuxleyDataNotFoundException()
            : base(ExceptionCode.huxleyError_RecordNotFound, "The record was not found.")
        {
        }
    }

    /// <summary>Raised by an application service that could not finish (the bank feeds auto approval of a feed).</summary>
    public class HuxleyApplicationException : HuxleyException
    {
        public HuxleyApplicationException(ExceptionCode exceptionCode, string message)
            : base(exceptionCode, message)
        {
        }
    }

    /// <summary>The validation codes the adapter compares by name.</summary>
    public static class HuxleyErrorCodes
    {
        public const Core.Validation.ValidationCodes Duplicate = Core.Validation.ValidationCodes.DuplicateValue;
    }

    public class HuxleySecurityException : HuxleyException
    {
        public HuxleySecurityException(string message)
            : base(ExceptionCode.huxleyError_Security, message)
        {
        }
    }

    public class HuxleySessionTimeoutException : HuxleyException
    {
        public HuxleySessionTimeoutException()
            : base(ExceptionCode.huxleyError_SessionTimeout, "The login session has expired.")
        {
        }
    }

    /// <summary>Raised by a business service with the validation results of the object it could not save.</summary>
    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults)
            : base("Validation failed: " + string.Join("; ", validationResults.Select(r => r.ToString())))
        {
            ValidationResults = validationResults.ToArray();
        }

        public IValidationResult[] ValidationResults { get; }
    }

    /// <summary>The names of the validation codes of Huxley's identity checks.</summary>
    public static class HuxleyIDValidationErrorCodes
    {
        public const Core.Validation.ValidationCodes ValueNotSpecified = Core.Validation.ValidationCodes.ValueNotSpecified;
    }

    /// <summary>The names of the validation codes of Huxley's access rights (users and roles).</summary>
    public static class AccessRightErrorCodes
    {
        public const Core.Validation.ValidationCodes UserNameInUse = Core.Validation.ValidationCodes.UserNameInUse;
    }

    public static class ValidationErrorCode
    {
        public const Core.Validation.ValidationCodes ProtectedSystemUserCannotBeChanged = Core.Validation.ValidationCodes.ProtectedSystemUserCannotBeChanged;
    }
}
