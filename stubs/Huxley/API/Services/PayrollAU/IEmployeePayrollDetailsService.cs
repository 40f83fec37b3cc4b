// Stand-in for Huxley's employee payroll details service.
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IEmployeePayrollDetailsService : IBusinessObjectService<IEmployeePayrollDetails>
    {
    }
}
