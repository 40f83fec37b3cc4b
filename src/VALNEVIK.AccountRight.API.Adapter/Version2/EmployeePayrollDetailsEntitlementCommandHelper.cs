/*
 * Validates the entitlements part of an API employee payroll details request and writes it onto a
 * Huxley payroll aggregate. Validate checks each entitlement against the category map and tags
 * each error with the item's position. Map first removes every existing entitlement and
 * user-defined entitlement line from the standard pay. It then adds lines back only for assigned
 * entitlements, reusing matching line objects by category id, and sets the current payroll year's
 * accrual carry-over for every listed entitlement. Map does not call Validate, so a category UID
 * missing from the map makes the dictionary indexer throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using IEmployeePayrollDetails = VALNEVIK.Huxley.API.Entities.IEmployeePayrollDetails;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    
    public interface IEmployeePayrollDetailsEntitlementCommandHelper
    {
        
        IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            EmployeePayrollDetailsDataContext dataContext);

        
        void Map(EmployeePayrollDetails apiEntity,
            IEmployeePayrollDetails huxleyAggregate,
            EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            IEmployeePayrollDetailsService service,
            ApiCompanyFile apiCompanyFile);
    }

    
    internal class EmployeePayrollDetailsEntitlementCommandHelper : IEmployeePayrollDetailsEntitlementCommandHelper
    {
        
        public IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            EmployeePayrollDetailsDataContext dataContext)
        {
            // A null entitlements list yields no validation errors.
            if (apiEntity.Entitlements == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }
            // AreFieldsValid takes the map as a Lazy; the factory just returns the dictionary
            // already passed in.
            var pcm = new Lazy<IDictionary<Guid, IPayrollCategoryLookup>>(() => payrollCategoriesMap);
            var acceptablePayrollCategoryTypes = new[] { PayrollCategoryType.Entitlement };
            // The index builds the error path, so the third entitlement's errors are prefixed with
            // "[2]". SelectMany is deferred, so the checks run only when the caller enumerates the
            // result.
            return apiEntity.Entitlements.SelectMany((t, i) => t.AreFieldsValid(acceptablePayrollCategoryTypes, pcm, $"{Settings.ApiName.Entitlements}[{i}]"));
        }

        #region DataMapping

        
        /// <summary>
        /// ToArray takes a snapshot, which Map relies on because it clears standardPay right after
        /// collecting these lines.
        /// </summary>
        private T[] GetLines<T>(IEnumerable<IEmployeePayrollDetailsLineBase> standardPay)
        {
            return standardPay.OfType<T>().ToArray();
        }

        
        public void Map(EmployeePayrollDetails apiEntity,
            IEmployeePayrollDetails huxleyAggregate,
            EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            IEmployeePayrollDetailsService service,
            ApiCompanyFile apiCompanyFile)
        {
            var standardPay = huxleyAggregate.StandardPay;
            var entitlementLines = GetLines<IEmployeePayrollDetailsEntitlementLine>(standardPay);
            var userDefinedEntitlementLines = GetLines<IEmployeePayrollDetailsUserDefinedEntitlementLine>(standardPay);
            var allLines = Enumerable.Empty<IEmployeePayrollDetailsLineBase>()
                .Concat(entitlementLines)
                .Concat(userDefinedEntitlementLines);
            // Keeps every line that is not an entitlement line, such as wage lines, in its
            // existing order.
            var toRetain = standardPay.Where(t => !allLines.Contains(t)).ToArray();
            // The collection is rebuilt rather than edited in place, so the retained lines come
            // first and any entitlement lines re-added below follow them.
            standardPay.Clear();
            toRetain.ForEach(standardPay.Add);

            // With no entitlements in the request, the entitlement lines stay removed and the
            // accruals are left as they are.
            if (apiEntity.Entitlements == null)
            {
                return;
            }
            var payrollSettings = apiCompanyFile.CreateService<IPayrollSettingsService>().GetPayrollSettings();
            // Falls back to the payroll year of today's date when no payroll settings are
            // returned.
            int currentPayrollYear = payrollSettings.Maybe(t => t.CurrentYear, DateUtility.GetPayrollYear(DateUtility.TodayForServices.Invoke()));
            foreach (var i in apiEntity.Entitlements.Where(t => t != null))
            {
                // The category's Id, not the API UID, links both accruals and lines.
                var category = payrollCategoriesMap[i.EntitlementCategory.UID];
                // SingleOrDefault throws if more than one accrual exists for the same year and
                // category.
                var existingAccural = huxleyAggregate.EntitlementAccruals.SingleOrDefault(t => t.PayrollYear == currentPayrollYear && t.EntitlementPayrollCategoryId == category.Id);
                if (existingAccural == null)
                {
                    existingAccural = service.GetNewEntitlementAccrual(category.Id, currentPayrollYear);
                    huxleyAggregate.EntitlementAccruals.Add(existingAccural);
                }
                // Carry-over is written even when the entitlement is not assigned.
                existingAccural.CarryOver = i.CarryOver;

                // An unassigned entitlement gets no line, so unassigning it removes the line that
                // was cleared above.
                if (i.IsAssigned)
                {
                    IEmployeePayrollDetailsLineBase line;
                    // Categories calculated on required days use the user-defined line type; all
                    // other categories use the plain entitlement line. An existing line for the
                    // category is reused, so its other settings survive.
                    if (category.CalculationBasis.HasValue && category.CalculationBasis.Value == PayrollCategoryCalculationBasis.DaysRequired)
                    {
                        line = userDefinedEntitlementLines.SingleOrDefault(t => t.EntitlementPayrollCategoryId == category.Id);
                        if (line == null)
                        {
                            line = service.GetNewUserDefinedEntitlementLine();
                            ((IEmployeePayrollDetailsUserDefinedEntitlementLine)line).EntitlementPayrollCategoryId = category.Id;
                        }
                    }
                    else
                    {
                        line = entitlementLines.SingleOrDefault(t => t.EntitlementPayrollCategoryId == category.Id);
                        if (line == null)
                        {
                            line = service.GetNewEntitlementLine();
                            ((IEmployeePayrollDetailsEntitlementLine)line).EntitlementPayrollCategoryId = category.Id;
                        }
                    }

                    if (line != null)
                    {
                        huxleyAggregate.StandardPay.Add(line);
                    }
                }
            }
        }
        #endregion
    }
}
