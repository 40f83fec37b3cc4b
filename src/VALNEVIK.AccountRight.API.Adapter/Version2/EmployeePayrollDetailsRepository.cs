/*
 * Builds an employee payroll details repository on the generic RepositoryEx2 base by handing it a
 * query helper and a command helper, with one request log writer shared by both helpers and the
 * base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeePayrollDetailsRepository :
        RepositoryEx2<EmployeePayrollDetails, IEmployeePayrollDetailsService, IEmployeePayrollDetails>
    {
        /// <summary>
        /// Each instance creates its own helpers and a fresh CommandContext, and the command helper
        /// also gets four sub-helpers, named for superannuation, deductions, employer expenses and
        /// entitlements.
        /// </summary>
        public EmployeePayrollDetailsRepository(IApiRequestLogWriter requestLogWriter) : base(
            new EmployeePayrollDetailsQueryHelperEx(requestLogWriter),
            new EmployeePayrollDetailsRepositoryCommandHelper(requestLogWriter,
                new CommandContext(),
                new EmployeePayrollDetailsSuperannuationCommandHelper(),
                new EmployeePayrollDetailsDeductionCommandHelper(),
                new EmployeePayrollDetailsEmployerExpenseCommandHelper(),
                new EmployeePayrollDetailsEntitlementCommandHelper()), requestLogWriter)
        {
        }
    }
}
