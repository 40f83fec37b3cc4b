// Stand-in for Huxley's payroll enumerations: payroll category types and hourly pay rates (numbers of PayrollCategory rows).
namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    /// <summary>The type of a payroll category (PayrollCategory.Type).</summary>
    public enum PayrollCategoryType
    {
    }
}

namespace VALNEVIK.Huxley.API.Enums.Payroll
{
    /// <summary>The pay rate of an hourly wage category (PayrollCategory.PayRate).</summary>
    public enum HourlyWagesPayRate
    {
    }
}

