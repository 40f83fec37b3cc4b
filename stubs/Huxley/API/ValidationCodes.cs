// Stand-in for Huxley's validation code names (VALNEVIK.Huxley.API.ValidationCodes): the codes of the validation results
// (Core.Validation.ValidationCodes) by the names the adapter's translations (payroll, purchases) use.
using Codes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.API
{
    public static class ValidationCodes
    {
        public const Codes RequiredField = Codes.ValueRequired;
        public const Codes InvalidField = Codes.InvalidValue;
        public const Codes DuplicateField = Codes.DuplicateValue;
        public const Codes PayrollCategoryUpdateChangesAmounts = Codes.PayrollCategoryUpdateChangesAmounts;
        public const Codes PayrollCategoryUpdateChangingTypeFailed = Codes.PayrollCategoryUpdateChangingTypeFailed;
        public const Codes PayrollCategoryUpdateUsedOnTimesheet = Codes.PayrollCategoryUpdateUsedOnTimesheet;
        public const Codes CannotDeleteSystemPayrollCategory = Codes.CannotDeleteSystemPayrollCategory;
        public const Codes PayrollCategoryDeleteLinkedEmployees = Codes.PayrollCategoryDeleteLinkedEmployees;
        public const Codes CannotDeletePayrollCategoryOnStandardPays = Codes.CannotDeletePayrollCategoryOnStandardPays;
        public const Codes CannotDeletePayrollCategoryOnTimesheets = Codes.CannotDeletePayrollCategoryOnTimesheets;
        public const Codes InvalidStpCategory = Codes.InvalidStpCategory;
        public const Codes DuplicateRecordSolelyBecauseOfUniqueNumber = Codes.DuplicateRecordSolelyBecauseOfUniqueNumber;
        public const Codes DuplicateRecordSolelyBecauseOfUniqueSupplierInvoiceNo = Codes.DuplicateRecordSolelyBecauseOfUniqueSupplierInvoiceNo;
        public const Codes SupplierHasNotSuppliedABNWarning = Codes.SupplierHasNotSuppliedABNWarning;
        public const Codes ExceedsCreditLimitFormattedTemplateInvalid = Codes.ExceedsCreditLimitFormattedTemplateInvalid;
        public const Codes CannotAlterDetailsOfAReconciledRecord = Codes.CannotAlterDetailsOfAReconciledRecord;
        public const Codes UsuallyJournalEntryWhereAccountTypeIsNotExpenseOrCostOfSales = Codes.UsuallyJournalEntryWhereAccountTypeIsNotExpenseOrCostOfSales;
        public const Codes EventIdMustMatchPattern = Codes.EventIdMustMatchPattern;
        public const Codes TooLittleInformationToBeAUsefulTransaction = Codes.TooLittleInformationToBeAUsefulTransaction;
        public const Codes TotalPaidMustBeBetweenZeroAndTotal = Codes.TotalPaidMustBeBetweenZeroAndTotal;
        public const Codes TextMustBeEqualToOrLessThanNCharacters = Codes.TextMustBeEqualToOrLessThanNCharacters;
    }
}
