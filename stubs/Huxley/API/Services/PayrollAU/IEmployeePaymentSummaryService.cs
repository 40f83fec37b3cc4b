// Stand-in for Huxley's employee payment summary service and the service faces (SAPI) of the pay and payment summary
// aggregates, which the adapter names as the services of the repositories that print their forms.
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IEmployeePaymentSummaryService
    {
        /// <summary>The latest payment summary of the employee's payroll details (by their UID); null when there is none.</summary>
        IEmployeePaymentSummaryAdditionalInfo GetEmployeePaymentSummaryAdditionalInfo(Guid employeePayrollDetailsUid);
    }
}

namespace VALNEVIK.Huxley.Services.API.PayrollAU.Services
{
    public interface ISAPIEmployeePaymentEventService : IBusinessObjectService<IEmployeePaymentEvent>
    {
    }

    public interface ISAPIEmployeePaymentSummaryService : IBusinessObjectService<IEmployeePaymentSummary>
    {
    }
}
