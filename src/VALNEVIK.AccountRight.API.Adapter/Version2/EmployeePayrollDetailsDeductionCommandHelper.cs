/*
 * Validates and applies the Deductions list of an API payroll details request onto a payroll
 * aggregate's StandardPay lines. Validate checks each deduction against the payroll category map
 * and allows user-defined deduction categories. Map then rebuilds StandardPay so that it keeps
 * every non-deduction line and holds exactly the deductions sent, reusing a category's existing
 * line where there is one. Map indexes the map by each deduction UID, so it expects the map to
 * hold every one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using IEmployeePayrollDetails = VALNEVIK.Huxley.API.Entities.IEmployeePayrollDetails;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class EmployeePayrollDetailsDeductionCommandHelper : IEmployeePayrollDetailsDeductionCommandHelper
    {
        public IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, EmployeePayrollDetailsDataContext dataContext)
        {
            if (apiEntity.Deductions == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }
            
            // Wraps the already built map only to match the Lazy parameter of
            // ValidateResourcePropertyExists; no lookup is deferred.
            var pcm = new Lazy<IDictionary<Guid, IPayrollCategoryLookup>>(() => payrollCategoriesMap);

            var acceptablePayrollCategoryTypes = new[]
            {
                PayrollCategoryType.DeductionUserDefined
            };

            // Each deduction is checked with its zero-based position and the property name
            // "Deductions", and all results are flattened into one sequence.
            return apiEntity.Deductions
                .SelectMany((x, i) => x
                    .ValidateResourcePropertyExists(pcm, acceptablePayrollCategoryTypes, true, "Deductions", i));
        }

        private T[] GetLines<T>(IEnumerable<IEmployeePayrollDetailsLineBase> standardPay)
        {
            return standardPay.OfType<T>().ToArray();
        }
        
        public void Map(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate,
            EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            IEmployeePayrollDetailsService service)
        {
            var currentStandardPays = huxleyAggregate.StandardPay;
            var deductionLines = GetLines<IEmployeePayrollDetailsDeductionLine>(currentStandardPays);
            var userDefinedDeductionLines = GetLines<IEmployeePayrollDetailsUserDefinedDeductionLine>(currentStandardPays);

            var allLines = Enumerable.Empty<IEmployeePayrollDetailsLineBase>().Concat(deductionLines).Concat(userDefinedDeductionLines);
            // ToArray snapshots the kept lines before Clear; a lazy Where over the list being
            // cleared would yield nothing.
            var hiddenStandardDeductions = currentStandardPays.Where(t => !allLines.Contains(t)).ToArray();

            currentStandardPays.Clear();
            hiddenStandardDeductions.ForEach(currentStandardPays.Add);
            
            // A null Deductions list still drops every existing deduction line, because the clear
            // above has already run.
            if (apiEntity.Deductions == null)
            {
                return;
            }

            foreach (var deduction in apiEntity.Deductions)
            {
                var category = payrollCategoriesMap[deduction.UID];
                IEmployeePayrollDetailsLineBase line;

                // Formula-based categories use user-defined deduction lines. A category with no
                // calculation basis, or any other basis, uses a plain deduction line.
                if (category.CalculationBasis.HasValue && category.CalculationBasis.Value == PayrollCalculationType.Formula )
                {
                    // Reusing the existing line keeps its stored values; SingleOrDefault throws if
                    // two existing lines share the category.
                    line = userDefinedDeductionLines.SingleOrDefault(t => t.DeductionPayrollCategoryId == category.Id);
                    if (line == null)
                    {
                        line = service.GetNewUserDefinedDeductionLine();
                        ((IEmployeePayrollDetailsUserDefinedDeductionLine)line).DeductionPayrollCategoryId = category.Id;
                    }
                }
                else
                {
                    line = deductionLines.SingleOrDefault(t => t.DeductionPayrollCategoryId == category.Id);
                    if (line == null)
                    {
                        line = service.GetNewDeductionLine();
                        ((IEmployeePayrollDetailsDeductionLine)line).DeductionPayrollCategoryId = category.Id;
                    }
                }

                if (line != null)
                {
                    huxleyAggregate.StandardPay.Add(line);
                }
            }
        }
    }
}
