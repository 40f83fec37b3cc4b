// Stand-in for Huxley's wage payroll category and superannuation fund objects.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class WagesPayrollCategoryObject : BusinessObjectBase, IWagesPayrollCategory
    {
        public string Description { get; set; }

        public STPCategory StpCategory { get; set; }

        public bool IsSystem { get; set; }

        public int? AccountId { get; set; }

        public WagePayrollCategoryType WageType { get; set; } = WagePayrollCategoryType.WorkHoursWage;

        public HourlyWagesPayRate PayRate { get; set; } = HourlyWagesPayRate.RegularRate;

        public decimal FixedHourlyPayRate { get; set; }

        public decimal PayRateMultiplier { get; set; } = 1;

        public bool AutoAdjustBase { get; set; }

        public ICollection<WagesExemptPayrollCategoryRefVO> ExemptPayrollCategories { get; } = new List<WagesExemptPayrollCategoryRefVO>();
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class SuperannuationFundObject : BusinessObjectBase, ISuperannuationFund
    {
        public string Description { get; set; }

        public string EmployerMembershipNumber { get; set; }

        public string ContactPhoneNumber { get; set; }

        public string Website { get; set; }

        public int FundType { get; set; }

        public bool IsPaySuperFund { get; set; }

        public string SuperProductAbn { get; set; }

        public string SuperProductId { get; set; }

        public string SuperProductName { get; set; }
    }
}
