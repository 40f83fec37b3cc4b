/*
 * Exposes employee payment summary reports as a read-only repository whose queries are built by
 * EmployeePaymentSummaryReportQueryHelperEx, sharing one request log writer with it.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class EmployeePaymentSummaryReportRepository : ReadableRepositoryEx<EmployeePaymentSummaryReport>
    {
        public EmployeePaymentSummaryReportRepository(IApiRequestLogWriter requestLogWriter)
            : base(new EmployeePaymentSummaryReportQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }
}
