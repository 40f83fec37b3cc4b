// Stand-in for Huxley's validation code names (VALNEVIK.Huxley.API.ValidationCodes): the codes of the validation results
// (Core.Validation.ValidationCodes) by the names the adapter's translations use.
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
    }
}
