/*
 * Classifies each employee payroll detail line type as calculated or not. Wage, addition,
 * deduction, superannuation, tax, reportable-amount and payment-summary-other lines return true,
 * and all other values return false.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    internal static class EmployeeStandardPayCalculationHelper
    {
        public static bool IsPayrollCategoryCalculated(EmployeePayrollDetailsLineTypes type)
        {
            // Starts as false, so any value matched by neither case group, such as an integer cast
            // outside the enum, returns false.
            var isCalculated = false;

            switch (type)
            {
                case EmployeePayrollDetailsLineTypes.WageLine:
                case EmployeePayrollDetailsLineTypes.AdditionLine:
                case EmployeePayrollDetailsLineTypes.DeductionLine:
                case EmployeePayrollDetailsLineTypes.SuperannuationLine:
                case EmployeePayrollDetailsLineTypes.TaxPayrollCategory:
                case EmployeePayrollDetailsLineTypes.ReportableAmountsLine:
                case EmployeePayrollDetailsLineTypes.PaymentSummaryOtherLine:
                    isCalculated = true;
                    break;
                // These cases only spell out the false result, since isCalculated already starts
                // out false.
                case EmployeePayrollDetailsLineTypes.ExpenseLine:
                case EmployeePayrollDetailsLineTypes.LeaveLine:
                case EmployeePayrollDetailsLineTypes.TaxableAllowancePayrollCategory:
                case EmployeePayrollDetailsLineTypes.TaxableBenefitPayrollCategory:
                case EmployeePayrollDetailsLineTypes.LeaveEntitlement:
                case EmployeePayrollDetailsLineTypes.LeaveCarryOver:
                case EmployeePayrollDetailsLineTypes.LeaveAccrual:
                    isCalculated = false;
                    break;
            }

            return isCalculated;
        }
    }
}
