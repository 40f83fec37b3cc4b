/*
 * Projected row for wage payroll categories. It extends the shared category columns with wage type
 * and hourly pay settings, which the wage query helper turns into an API HourlyDetails object.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums.Payroll;
using CategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using WageType = VALNEVIK.AccountRight.API.Version2.Contracts.PayrollCategoryWageType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategoryWageDto : PayrollCategoryDto
    {
        public WagePayrollCategoryType WageType { get; set; }

        /// <summary>
        /// Copied to the API entity only when PayRate is the regular-rate option.
        /// </summary>
        public decimal RegularRateMultiplier { get; set; }

        /// <summary>
        /// Copied to the API entity only when PayRate is the fixed-rate option.
        /// </summary>
        public decimal FixedHourlyPayRate { get; set; }

        public HourlyWagesPayRate PayRate { get; set; }

        public bool AutoAdjustBase { get; set; }
    }
}
