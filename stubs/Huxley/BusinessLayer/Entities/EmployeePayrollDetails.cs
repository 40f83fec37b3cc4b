// Stand-in for Huxley's employee payroll details object.
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class EmployeePayrollDetailsObject : BusinessObjectBase, IEmployeePayrollDetails
    {
        public int EmployeeId { get; set; }
    }
}
