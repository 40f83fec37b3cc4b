// Stand-in for Huxley's wage payroll category business object (a PayrollCategory row of type Wage) and its exemptions.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities.PayrollAU
{
    public interface IWagesPayrollCategory : IAggregateRoot
    {
        Guid? UID { get; }

        string Description { get; set; }

        STPCategory StpCategory { get; set; }

        /// <summary>A system category (such as Base Hourly): only its name, STP category and exemptions change.</summary>
        bool IsSystem { get; }

        /// <summary>The wages expense account that overrides the employee's; null for none.</summary>
        int? AccountId { get; set; }

        WagePayrollCategoryType WageType { get; set; }

        HourlyWagesPayRate PayRate { get; set; }

        decimal FixedHourlyPayRate { get; set; }

        decimal PayRateMultiplier { get; set; }

        bool AutoAdjustBase { get; set; }

        /// <summary>The categories the wages are exempt from.</summary>
        ICollection<WagesExemptPayrollCategoryRefVO> ExemptPayrollCategories { get; }
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.ValueObjects
{
    /// <summary>A category a wage category is exempt from (a PayrollCategoryExemption row).</summary>
    public class WagesExemptPayrollCategoryRefVO
    {
        public int PayrollCategoryId { get; set; }

        public WagesExemptPayrollCategoryType PayrollCategoryTypeEnum { get; set; }
    }
}
