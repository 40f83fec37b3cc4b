/*
 * Declares one query helper per payment summary form. Each helper only passes two flags to the
 * base class: whether it reads amended or original summaries, and whether it keeps only employees
 * with a termination date. Every form has an original helper and an amended helper. Only the ETP
 * pair restricts to terminated employees.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.PayrollEmployeePayment
{
    public partial class EmployeePaymentSummaryINBQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryINB>
    {
        public EmployeePaymentSummaryINBQueryHelper() : base(amended: false, terminatedOnly: false)
        {
        }
    }

    public partial class EmployeePaymentSummaryINBAmendedQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryINBAmended>
    {
        public EmployeePaymentSummaryINBAmendedQueryHelper() : base(amended: true, terminatedOnly: false)
        {
        }
    }

    public partial class EmployeePaymentSummaryETPQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryETP>
    {
        /// <summary>
        /// The base query adds TerminationDate IS NOT NULL here. A summary of an employee who is
        /// still employed is therefore not found by this helper, even when its UID exists.
        /// </summary>
        public EmployeePaymentSummaryETPQueryHelper() : base(amended: false, terminatedOnly: true)
        {
        }
    }

    public partial class EmployeePaymentSummaryETPAmendedQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryETPAmended>
    {
        /// <summary>
        /// Both filters apply here, so a summary must be marked amended and must belong to an
        /// employee with a termination date.
        /// </summary>
        public EmployeePaymentSummaryETPAmendedQueryHelper() : base(amended: true, terminatedOnly: true)
        {
        }
    }

    public partial class EmployeePaymentSummaryFBTQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryFBT>
    {
        public EmployeePaymentSummaryFBTQueryHelper() : base(amended: false, terminatedOnly: false)
        {
        }
    }

    public partial class EmployeePaymentSummaryFBTAmendedQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryFBTAmended>
    {
        public EmployeePaymentSummaryFBTAmendedQueryHelper() : base(amended: true, terminatedOnly: false)
        {
        }
    }

    public partial class EmployeePaymentSummaryLHQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryLH>
    {
        public EmployeePaymentSummaryLHQueryHelper() : base(amended: false, terminatedOnly: false)
        {
        }
    }

    public partial class EmployeePaymentSummaryLHAmendedQueryHelper : EmployeePaymentSummaryQueryHelperBase<EmployeePaymentSummaryLHAmended>
    {
        public EmployeePaymentSummaryLHAmendedQueryHelper() : base(amended: true, terminatedOnly: false)
        {
        }
    }
}
