// Stand-in for Huxley's employee payroll details service (with the new lines of a standard pay) and payroll settings service.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.PayrollAU
{
    public interface IEmployeePayrollDetailsService : IBusinessObjectService<IEmployeePayrollDetails>
    {
        IEmployeePayrollDetailsLine GetNewSalaryLine();

        IEmployeePayrollDetailsHourlyWagesLine GetNewHourlyLine();

        IEmployeePayrollDetailsTaxLine GetNewTaxLine();

        IEmployeePayrollDetailsDeductionLine GetNewDeductionLine();

        IEmployeePayrollDetailsUserDefinedDeductionLine GetNewUserDefinedDeductionLine();

        IEmployeePayrollDetailsExpenseLine GetNewExpenseLine();

        IEmployeePayrollDetailsSuperannuationExpenseLine GetNewSuperannuationExpenseLine();

        IEmployeePayrollDetailsUserDefinedSuperannuationExpenseLine GetNewUserDefinedSuperannuationExpenseLine();

        IEmployeePayrollDetailsSuperannuationDeductionBeforeTaxLine GetNewSuperannuationDeductionBeforeTaxLine();

        IEmployeePayrollDetailsUserDefinedSuperannuationDeductionBeforeTaxLine GetNewUserDefinedSuperannuationDeductionBeforeTaxLine();

        IEmployeePayrollDetailsSuperannuationDeductionAfterTaxLine GetNewSuperannuationDeductionAfterTaxLine();

        IEmployeePayrollDetailsUserDefinedSuperannuationDeductionAfterTaxLine GetNewUserDefinedSuperannuationDeductionAfterTaxLine();

        IEmployeePayrollDetailsEntitlementLine GetNewEntitlementLine();

        IEmployeePayrollDetailsUserDefinedEntitlementLine GetNewUserDefinedEntitlementLine();

        IEntitlementAccrual GetNewEntitlementAccrual(int entitlementPayrollCategoryId, int payrollYear);
    }

    public interface IPayrollSettingsService
    {
        /// <summary>The settings; null when the company file has no payroll information.</summary>
        IPayrollSettings GetPayrollSettings();
    }
}
