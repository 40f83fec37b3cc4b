/*
 * Flat row for one payroll category line of an employee's payroll details;
 * EmployeeStandardPayRepository fetches these, groups them by EmployeePayrollDetailsId, and maps
 * each group to the API's payroll category lines.
 */
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeePayrollDetailsLineDto
    {
        public int EmployeePayrollDetailsId { get; set; }

        public System.Guid PayrollCategoryUID { get; set; }

        public string PayrollCategoryName { get; set; }

        public PayrollCategoryType PayrollCategoryType { get; set; }

        public decimal? Hours { get; set; }

        public decimal? Amount { get; set; }

        public JobLinkDto JobLinkDto { get; set; }

        public EmployeePayrollDetailsLineTypes Type { get; set; }
        public int? CalculationBasis { get; set; }
    }
}
