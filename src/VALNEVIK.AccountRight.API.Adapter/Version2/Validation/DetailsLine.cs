/*
 * Holds an employee payroll details line together with an integer index, as a value type.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    internal struct DetailsLine
    {
        public int Index;
        public EmployeePayrollDetailsLine Line;
    }
}
