using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an employee's payroll details.
    /// </summary>
    public class EmployeePayrollDetailsLink
    {
        public Guid UID { get; set; }
    }
}
