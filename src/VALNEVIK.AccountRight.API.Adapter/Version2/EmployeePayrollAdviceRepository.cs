/*
 * Exposes employee payroll advice records for reading by passing a payroll advice query helper,
 * built with the same request log writer, into the readable repository base.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
	public class EmployeePayrollAdviceRepository : ReadableRepositoryEx<EmployeePayrollAdvice>
	{
		public EmployeePayrollAdviceRepository(IApiRequestLogWriter requestLogWriter) : base(new EmployeePayrollAdviceRepositoryQueryHelper(requestLogWriter), requestLogWriter)
		{
		}
	}
}
