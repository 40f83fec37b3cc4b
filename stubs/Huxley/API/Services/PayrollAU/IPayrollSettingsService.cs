// Stand-in for Huxley's payroll settings service and the settings it reads (the PayrollSetting row).
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IPayrollSettings
    {
        /// <summary>The payroll year the file is in, named by the year it ends in.</summary>
        int CurrentYear { get; }
    }
}

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IPayrollSettingsService
    {
        /// <summary>The file's payroll settings; null when it has none.</summary>
        IPayrollSettings GetPayrollSettings();
    }
}
