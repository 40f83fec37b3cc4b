/*
 * Supplies the employee projection of payroll details fields as an expression tree, which the
 * query builder can translate into selected columns.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class EmployeeRepositoryQueryHelperEx
    {
        /// <summary>
        /// The employee's own fields, read from the payroll details row joined in CombinedExpressionRelatedJoins.
        /// </summary>
        private static Expression<Func<EmployeeDto>> EmployeeExpression()
        {
            // The fields are unaliased, so they bind to the unaliased EmployeePayrollDetail of the
            // calling query.
            return () => new EmployeeDto
            {
                EmployeePayrollDetailsUid = EmployeePayrollDetailFields.Uid.ToValue<Guid?>(),
                BillingRate = EmployeePayrollDetailFields.BillingRate.ToValue<decimal?>(),
                CostPerHour = EmployeePayrollDetailFields.CostPerHour.ToValue<decimal?>()
            };
        }
    }
}
