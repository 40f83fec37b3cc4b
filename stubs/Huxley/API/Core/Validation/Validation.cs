// Stand-in for Huxley's business validation: results naming the property at fault, and the exception carrying them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.API.Core.Validation
{
    public enum Severity
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        HardFail = Error
    }

    public enum ValidationCodes
    {
        NoValidationError = 0,
        ValueRequired = 1001,
        ValueTooLong = 1002,
        ValueOutOfRange = 1003,
        DuplicateValue = 1004,
        ReferenceNotFound = 1005,
        RecordInUse = 1006,
        HeaderAccountNotAllowed = 1007,
        JournalOutOfBalance = 1008,
        JournalHasNoLines = 1009,
        AccountWithSameNumberAlreadyExist = 1010,
        ParentAccountNotFound = 1011,
        InvalidParentAccount = 1012,
        ParentAccountCannotBeHeaderAcount = 1013,
        AssociatedArLiveAccountNotFound = 1014,

        // Why e-mail cannot be sent (the e-mail limit service).
        SendingEmailLimit = 1015,
        SendingEmailLimited = 1016,
        EmailLimitExceptionOccured = 1017,

        // Why a payroll category or an employee's payroll details cannot be saved or deleted.
        InvalidValue = 3001,
        CannotDeleteSystemPayrollCategory = 3002,
        PayrollCategoryDeleteLinkedEmployees = 3003,
        PayrollCategoryUpdateChangesAmounts = 3004,
        PayrollCategoryUpdateChangingTypeFailed = 3005,
        PayrollCategoryUpdateUsedOnTimesheet = 3006,
        CannotDeletePayrollCategoryOnStandardPays = 3007,
        CannotDeletePayrollCategoryOnTimesheets = 3008,
        InvalidStpCategory = 3009,
        ValueNegativeOrZero = 3010,
        ValueZeroAfterApplyingPercentage = 3011,
        PayrollSalariedEmployeesMustBeLinkedToBaseSalaryWageCategory = 3012,
        PayrollHourlyEmployeesMustBeLinkedToBaseHourlyWageCategory = 3013,
        PayrollWageCategoryUsedInTimesheetCannotBeUnAssigned = 3014,
        OriginCountryIsInvalid = 3015,
        IncomeStreamIsInvalid = 3016
    }

    /// <summary>The payroll validation codes by the names the adapter's payroll details translation uses.</summary>
    public static class ValidationErrorCodes
    {
        public const ValidationCodes PayrollSalariedEmployeesMustBeLinkedToBaseSalaryWageCategory = ValidationCodes.PayrollSalariedEmployeesMustBeLinkedToBaseSalaryWageCategory;
        public const ValidationCodes PayrollHourlyEmployeesMustBeLinkedToBaseHourlyWageCategory = ValidationCodes.PayrollHourlyEmployeesMustBeLinkedToBaseHourlyWageCategory;
        public const ValidationCodes PayrollWageCategoryUsedInTimesheetCannotBeUnAssigned = ValidationCodes.PayrollWageCategoryUsedInTimesheetCannotBeUnAssigned;
        public const ValidationCodes OriginCountryIsInvalid = ValidationCodes.OriginCountryIsInvalid;
        public const ValidationCodes IncomeStreamIsInvalid = ValidationCodes.IncomeStreamIsInvalid;
    }

    /// <summary>A business service that checks an object before it is saved.</summary>
    public interface IValidator
    {
        /// <summary>The errors the object would be saved with; none when it can be saved.</summary>
        IEnumerable<IValidationResult> Validate(object businessObject);
    }

    /// <summary>Validation codes the adapter recognises by number (the same numbers as the matching ValidationCodes).</summary>
    public enum HuxleyValidationErrorCode
    {
        StringLengthExceeded = ValidationCodes.ValueTooLong,
        ApprovableTimeException = 2001,
        UnpaidBalanceShippingCharge = 2002
    }

    public interface IValidationResult
    {
        Severity Severity { get; }

        ValidationCodes Code { get; }

        string PropertyName { get; }

        string Message { get; }

        /// <summary>The business object at fault.</summary>
        object BusinessObject { get; }

        /// <summary>The values of the message (for ValueTooLong: the maximum length).</summary>
        object[] Parameters { get; }
    }

    public sealed class HuxleyValidationResult : IValidationResult
    {
        public HuxleyValidationResult(ValidationCodes code, string propertyName, string message, object businessObject = null,
            object[] parameters = null, Severity severity = Severity.Error)
        {
            Code = code;
            PropertyName = propertyName;
            Message = message;
            BusinessObject = businessObject;
            Parameters = parameters ?? new object[0];
            Severity = severity;
        }

        public Severity Severity { get; }

        public ValidationCodes Code { get; }

        public string PropertyName { get; }

        public string Message { get; }

        public object BusinessObject { get; }

        public object[] Parameters { get; }

        public override string ToString() => $"{Severity} {Code} {PropertyName}: {Message}";
    }

    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults)
            : base("Validation failed: " + string.Join("; ", validationResults.Select(r => r.ToString())))
        {
            ValidationResults = validationResults.ToArray();
        }

        public IValidationResult[] ValidationResults { get; }
    }
}
