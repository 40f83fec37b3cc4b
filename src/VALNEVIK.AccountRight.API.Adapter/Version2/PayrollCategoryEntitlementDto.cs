/*
 * Flat data holder for one entitlement payroll category row, extending PayrollCategoryDto with its
 * calculation basis, pay advice flag and year-end carry-over flag;
 * PayrollCategoryEntitlementRepositoryQueryHelperEx maps it to the PayrollCategoryEntitlement
 * contract.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Linq.Expressions;

using PayrollCategoryEntitlementCalculationBasis = VALNEVIK.Huxley.API.Enums.Payroll.EntitlementCalculationBasis;
using CalculationBasisPeriod = VALNEVIK.Huxley.API.Enums.Payroll.EntitlementCalculationBasisPeriod;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategoryEntitlementDto : PayrollCategoryDto
    {
        public PayrollCategoryEntitlementCalculationBasis CalculationBasis { get; set; }

        /// <summary>
        /// Read only when the basis is a percentage of another payroll category, along with the
        /// CalculationBasisPayrollCategory properties.
        /// </summary>
        public decimal CalculationBasisPercentage { get; set; }

        public Guid CalculationBasisPayrollCategoryUID { get; set; }

        public PayrollCategoryType CalculationBasisPayrollCategoryType { get; set; }

        public string CalculationBasisPayrollCategoryDescription { get; set; }

        /// <summary>
        /// Read only for a fixed hours of hours worked basis; CalculationBasisPeriod is held as an
        /// int and converted to the accrual period during mapping.
        /// </summary>
        public decimal CalculationBasisHours { get; set; }

        public int CalculationBasisPeriod { get; set; }

        public bool PrintOnPayAdvice{ get; set; }

        public bool EndYearCarryOverEntitlement{ get; set; }
    }
}
