// Stand-in for Huxley's employee payroll details business object (an employee's EmployeePayrollDetail row).
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IEmployeePayrollDetails : IAggregateRoot
    {
        /// <summary>Card record id of the employee.</summary>
        int EmployeeId { get; set; }
    }
}
