/*
 * Carries the carried-over entitlement balance for one employee, one entitlement payroll category
 * and one payroll year.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class EntitlementAccrualDto
    {
        public int EmployeePayrollDetailsId { get; set; }
        public int EntitlementPayrollCategoryId { get; set; }
        public int PayrollYear { get; set; }
        public decimal CarryOver { get; set; }
    }
}
