/*
 * Flat data holder for one expense payroll category row, extending PayrollCategoryDto with
 * calculation basis, limit, threshold, expense account and pay advice settings. The basis and
 * limit groups follow the same layout as PayrollCategoryDeductionDto, but name the Huxley payroll
 * enums by full namespace rather than through aliases.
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

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategoryExpenseDto : PayrollCategoryDto
    {
        public VALNEVIK.Huxley.API.Enums.Payroll.ExpenseCalculationBasis CalculationBasis { get; set; }

        /// <summary>
        /// Grouped like the deduction DTO: a percentage with the referenced category's UID, type
        /// and description, then an amount with its period.
        /// </summary>
        public decimal CalculationBasisPercentage { get; set; }

        public Guid CalculationBasisPayrollCategoryUID { get; set; }

        public PayrollCategoryType CalculationBasisPayrollCategoryType { get; set; }

        public string CalculationBasisPayrollCategoryDescription { get; set; }

        public decimal CalculationBasisAmount { get; set; }

        public VALNEVIK.Huxley.API.Enums.Payroll.ExpenseCalculationBasisPeriod CalculationBasisPeriod { get; set; }

        public VALNEVIK.Huxley.API.Enums.Payroll.PayrollCategoryLimit LimitType { get; set; }

        public decimal LimitPercentage { get; set; }

        public Guid LimitPayrollCategoryUID { get; set; }

        public PayrollCategoryType LimitPayrollCategoryType { get; set; }

        public string LimitPayrollCategoryDescription { get; set; }

        public decimal LimitAmount { get; set; }

        public VALNEVIK.Huxley.API.Enums.Payroll.PayrollLimitBasisPeriod LimitPeriod { get; set; }

        public decimal Threshold { get; set; }

        /// <summary>
        /// Nullable, so a row may carry no expense account.
        /// </summary>
        public int? ExpenseAccountId { get; set; }

        public bool PrintOnPayAdvice{ get; set; }
    }
}
