// Stand-in for Huxley's business validation: results naming the property at fault (the exception carrying them is in Exceptions.cs).
using System;
using System.Collections.Generic;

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
        ValueNotSpecified = 1000,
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

        // Why a transfer of money cannot be saved: the account it goes to (or comes from) cannot take a transfer, or
        // both are the same account.
        TransferToAccountInvalid = 6036,
        TransferFromAccountInvalid = 6040,
        TransferAccountsSame = 6041,

        // Why a bank feed message cannot be imported: its institution is not the feed's.
        BankFeedInvalidInstitutionName = 6130,

        // Items and inventory journals (the item and inventory services; the adapter's item helpers translate them).
        ExternallyIdentifyingBoughtItemHasNoIsBought = 1101,
        ExternallyIdentifyingItemHasNoIsSoldItem = 1102,
        ExternallyIdentifyingInventoriedItemHasNoIsInventoried = 1103,
        ExternallyIdentifyingItemDoesNotHaveUsableBuyingInformation = 1104,
        ExternallyIdentifyingItemDoesNotHaveUsableRestockingInformation = 1105,
        ExternallyIdentifyingBuyingItemHasBadCost = 1106,
        ExternallyIdentifyingBuyingItemHasBadSellingPrice = 1107,
        ExternallyIdentifyingInventoriedBuyingItemHasBadCost = 1108,
        InventoryAdjustmentTotalZero = 1111,
        MissingLocationName = 1112,
        DuplicatedLocationName = 1113,
        InvoiceMustNotHaveJobAccount = 1114,
        InvoiceMustHaveJobAccount = 1115,
        FlooredPeriodEndingBalance = 1116,
        ADJ_IS_IMPORT_NEGATIVE_INV_QTY = 1121,
        SVC_NONINVITEM_NOMORESERVADJ = 1122,
        ADJ_IS_IMPORT_DUPLICATE = 1123,
        ADJ_IS_IMPORT_INVALID_DATE = 1124,

        AllowableAmountIsExceeded = 1026,

        // Customer payments, credit settlements and refunds.
        VALIDATION_INVOICE_DATE_CANNOT_BE_EMPTY = 1201,
        VALIDATION_INVOICE_DATE_NOT_VALID = 1202,
        VALIDATION_INVOICE_C_ATTEMPT_ON_LOCK_PREIOD = 1203,
        ERROR_RecievePaymentSaleEventCustomerMismatch = 1204,
        RECEIVEPAYMENT_CUSTOMER_PAYMENT_MUST_MATCH_ORDER_INVOICE_CUSTOMER = ERROR_RecievePaymentSaleEventCustomerMismatch,
        ERROR_RecievePaymentSaleOrderCustomerMismatch = 1205,
        ERROR_REC_DiscountSaleCustomerMismatch = 1206,
        ERROR_ReceivePaymentFisExpensesAccountNotSet = 1207,
        ERROR_ReceivePaymentMissingSurchargeAccount = 1208,
        MaxSourceInvoiceAmountExceeded = 1209,
        CannotSettleForeignInvoicesInCurrenciesDifferentToCreditInvoice = 1210,

        // What a purchase's save can find (the purchase services).
        DuplicateRecordSolelyBecauseOfUniqueNumber = 1018,
        DuplicateRecordSolelyBecauseOfUniqueSupplierInvoiceNo = 1019,
        SupplierHasNotSuppliedABNWarning = 1020,
        ExceedsCreditLimitFormattedTemplateInvalid = 1021,
        CannotAlterDetailsOfAReconciledRecord = 1022,
        UsuallyJournalEntryWhereAccountTypeIsNotExpenseOrCostOfSales = 1023,
        EventIdMustMatchPattern = 1024,
        TooLittleInformationToBeAUsefulTransaction = 1025,
        TotalPaidMustBeBetweenZeroAndTotal = 1027,
        TextMustBeEqualToOrLessThanNCharacters = ValueTooLong,

        // The users of the company file.
        ProtectedSystemUserCannotBeChanged = 4188,
        UserNameInUse = 4189,

        // The NZ GST return's period.
        LastMonthInReportPeriodOutOfRange = 4190,
        YouCannotReportGSTTransactionInTheCompanyBefore = 4191,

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
        IncomeStreamIsInvalid = 3016,

        // Why an activity cannot be saved or deleted.
        ActivityWithProjectCannotBeDeleted = 1350,
        ActivityTypeCannotBeChangedIfActivityWasUsedForTimeBilling = 1351,
        ActivityTypeCannotBeChangedIfActivityWasUsedForTimeTransaction = 1352,
        ActivityStatusCannotBeChangedIfActivityWasUsedForTimeBilling = 1353,
        TaxCodeCreditOrDebitOrExemptOrOutOfScope = 1354,
        RecordTypeToAccountTypeMapping = 1355,
        DisplayIDAlreadyExists = 1356,

        // Why an activity slip cannot be saved.
        ActivitySlipProviderShouldNotBeNull = 1357,
        ActivitySlipCustomerIsInvalid = 1358,
        ActivitySlipActivityShouldNotBeNull = 1359,
        ActivitySlipUnitCountShouldNotBeNull = 1360,
        ActivitySlipRateShouldNotBeNull = 1361,
        ActivitySlipRateIsInvalid = 1362,
        ActivitySlipUIDShouldNotBeEmpty = 1363,
        ActivitySlipJobShouldNotBeNull = 1364,
        ActivitySlipJobIsInvalid = 1365,
        ActivitySlipJobActivityCustomerDoesNotMatch = 1366,
        ActivitySlipActivityProviderDoesNotMatch = 1367,
        ActivitySlipRateMustBeSetToZero = 1368,
        ActivitySlipUIDAlreadyExists = 1369,
        ActivitySlipJobIsInactive = 1370,
        ActivitySlipSalaryRateMustBeSetToZero = 1371,
        ActivitySlipSalaryPayrollCategoryDoesNotMatch = 1372,
        ActivitySlipSalaryPayrollCategoryIsInvalid = 1373,
        ActivitySlipUIDAlreadyUsed = 1374,
        ActivitySlipProviderDoesNotMatch = 1375,
        ActivitySlipActivityCustomerDoesNotMatch = 1376,

        // Why a timesheet's entries or slips cannot be saved.
        CustomerMustBeSpecified = 1377,
        PayrollCategoryNotAllocatedToEmployeeCard = 1378,
        InvalidPayrollCategoryForReferenceType = 1379,
        TimesheetsCanOnlyHaveHourlyPayrollCategories = 1380,
        ActivitySlipsCanOnlyHaveHourlyPayrollCategories = 1381,
        TimesheetIsProcessed = 1382,
        StatusIsProcessed = 1383,
        CannotModifiedProcessedTimesheet = 1384,
        CannotDeleteProcessedTimesheet = 1385,
        TimesheetMustBelongToEmployee = 1386,
        ProcessedTimesheetCannotBeChanged = 1387,
        RowDoesNotBelongToEmployeeEntry = 1388,
        ActivitySlipDoesNotBelongToEmployee = 1389,
        OnlyHourlyActivitiesAllowed = 1390,

        // Supplier payments, debit settlements and debit refunds (the date checks are those a paycheck shares).
        BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard = 1251,
        PayBillEvent_AllApplicationsMustBeInTheSameCurrencyAsTheEventIfPayBillEventIsNotForTheCompanyFileCurrency = 1252,
        EmployeePaycheck_DateIsNotWithinPeriodEndingDateRange = 1253,
        EmployeePaycheck_PaycheckDateCannotBeSetIntoFuture = 1254
    }

    /// <summary>The validation codes of a settle sale return (credit settlement).</summary>
    public static class SettleSaleReturnEventValidationErrorCode
    {
        public const ValidationCodes MaxSourceInvoiceAmountExceeded = ValidationCodes.MaxSourceInvoiceAmountExceeded;

        public const ValidationCodes CannotSettleForeignInvoicesInCurrenciesDifferentToCreditInvoice = ValidationCodes.CannotSettleForeignInvoicesInCurrenciesDifferentToCreditInvoice;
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
}
