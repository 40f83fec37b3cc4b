/*
 * Validates and applies the EmployerExpenses list of an API payroll details request onto a payroll
 * aggregate's StandardPay lines. Validate checks each expense against the payroll category map and
 * allows only employment expense categories. Map rebuilds StandardPay to keep all non-expense
 * lines plus one line per expense sent, reusing the existing line for a category or asking the
 * service for a new one.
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
    internal class EmployeePayrollDetailsEmployerExpenseCommandHelper : IEmployeePayrollDetailsEmployerExpenseCommandHelper
    {
        public IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, EmployeePayrollDetailsDataContext dataContext)
        {
            if (apiEntity.EmployerExpenses == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }
            
            // Wraps the already built map only to fit the Lazy parameter that
            // ValidateResourcePropertyExists takes.
            var pcm = new Lazy<IDictionary<Guid, IPayrollCategoryLookup>>(() => payrollCategoriesMap);

            var acceptablePayrollCategoryTypes = new[]
            {
                PayrollCategoryType.EmploymentExpense
            };

            return apiEntity.EmployerExpenses
                .SelectMany((x, i) => x
                    .ValidateResourcePropertyExists(pcm, acceptablePayrollCategoryTypes, true, "EmployerExpenses", i));
        }

        private T[] GetLines<T>(IEnumerable<IEmployeePayrollDetailsLineBase> standardPay)
        {
            return standardPay.OfType<T>().ToArray();
        }

        public void Map(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate,
            EmployeePayrollDetailsDataContext dataContext, IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            IEmployeePayrollDetailsService service)
        {
            var currentStandardPays = huxleyAggregate.StandardPay;
            var lines = GetLines<IEmployeePayrollDetailsExpenseLine>(currentStandardPays);
            // ToArray snapshots the kept lines before Clear empties the list they are read from.
            var hiddenStandardExpenses = currentStandardPays.Where(t => !lines.Contains(t)).ToArray();
            
            currentStandardPays.Clear();
            hiddenStandardExpenses.ForEach(currentStandardPays.Add);
            
            // With a null list, every existing expense line has already been removed.
            if (apiEntity.EmployerExpenses == null)
            {
                return;
            }

            foreach (var expense in apiEntity.EmployerExpenses)
            {
                // The indexer expects the expense UID to be in the map. An existing line for the
                // same category is reused with its values, and SingleOrDefault throws if two
                // existing lines share that category.
                var category = payrollCategoriesMap[expense.UID];
                var line = lines.SingleOrDefault(t => t.ExpensePayrollCategoryId == category.Id);

                if (line == null)
                {
                    line = service.GetNewExpenseLine();
                    line.ExpensePayrollCategoryId = category.Id;
                }

                huxleyAggregate.StandardPay.Add(line);
            }
        }
    }
}
