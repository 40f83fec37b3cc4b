/*
 * The kinds of payroll category; the last four names are aliases of earlier values.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    public enum PayrollCategoryType
    {
        Undefined,
        Wage,
        Entitlement,
        Deduction,
        Superannuation,
        Expense,
        SuperGuaranteeCharge,
        PostTaxDeduction,
        Reportable,
        Tax,
        Income = Wage,
        OtherWages = Wage,
        EmployerExpense = Expense,
        /// <summary>
        /// SuperannuationExpense has PostTaxDeduction's value, not Superannuation's or Expense's.
        /// </summary>
        SuperannuationExpense = PostTaxDeduction
    }
}
