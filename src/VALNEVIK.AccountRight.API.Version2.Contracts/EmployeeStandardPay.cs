using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An employee's standard pay: the hours and amounts each of the employee's payroll categories takes in a usual pay
    /// (the UID is the employee's payroll details').
    /// </summary>
    public class EmployeeStandardPay : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public EmployeeLink Employee { get; set; }

        public EmployeePayrollDetailsLink EmployeePayrollDetails { get; set; }

        public PayFrequency PayFrequency { get; set; }

        public decimal HoursPerPayFrequency { get; set; }

        public CategoryLink Category { get; set; }

        public string Memo { get; set; }

        public EmployeePayrollDetailsLine[] PayrollCategories { get; set; }
    }

    /// <summary>
    /// A payroll category of an employee's standard pay: its hours and amount, none for one the pay calculates.
    /// </summary>
    public class EmployeePayrollDetailsLine
    {
        public PayrollCategoryLink PayrollCategory { get; set; }

        public decimal? Hours { get; set; }

        public decimal? Amount { get; set; }

        public bool IsCalculated { get; set; }

        public JobLink Job { get; set; }
    }
}
