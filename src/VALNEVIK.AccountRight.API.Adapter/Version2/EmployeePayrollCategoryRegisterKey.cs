/*
 * Value key that pairs an employee payroll details id with a payroll category id so it can be used
 * in hash-based collections. Two keys are equal when both ids match, and the hash is worked out
 * once in the constructor.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class EmployeePayrollCategoryRegisterKey
    {
        private readonly int _hashCode;

        public EmployeePayrollCategoryRegisterKey(int employeePayrollDetailsId, int payrollCategoryId)
        {
            EmployeePayrollDetailsId = employeePayrollDetailsId;
            PayrollCategoryId = payrollCategoryId;
            // Caching the hash is sound only because both ids have private setters and are
            // assigned here alone, so the hash cannot change after the key is put in a dictionary.
            _hashCode = CalculateHashCode();
        }

        public int EmployeePayrollDetailsId { get; private set; }

        public int PayrollCategoryId { get; private set; }

        public override bool Equals(object obj)
        {
            var key = obj as EmployeePayrollCategoryRegisterKey;
            if (key == null)
            {
                return false;
            }

            // Goes through the == operator so that Equals and == always agree.
            return this == key;
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        private int CalculateHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply-and-add wrap on overflow instead of throwing when
                // the build checks arithmetic.
                return (17 * 23 + EmployeePayrollDetailsId.GetHashCode()) * 23 + PayrollCategoryId.GetHashCode();
            }
        }

        public static bool operator ==(EmployeePayrollCategoryRegisterKey a, EmployeePayrollCategoryRegisterKey b)
        {
            // Covers the same instance passed twice and also two nulls.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object stop this overloaded operator from calling itself over and over.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.EmployeePayrollDetailsId == b.EmployeePayrollDetailsId
                   && a.PayrollCategoryId == b.PayrollCategoryId;
        }

        public static bool operator !=(EmployeePayrollCategoryRegisterKey a, EmployeePayrollCategoryRegisterKey b)
        {
            return !(a == b);
        }
    }
}
