// Stand-in for Huxley's wage payroll category service; it also validates a category before it is saved (IValidator).
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IWagesPayrollCategoryService : IBusinessObjectService<IWagesPayrollCategory>
    {
    }
}
