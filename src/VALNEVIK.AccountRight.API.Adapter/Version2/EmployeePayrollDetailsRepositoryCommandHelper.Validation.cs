/*
 * Checks an employee's payroll details against the company file's records and collects every
 * failure instead of stopping at the first. Two local helpers cover the two kinds of check:
 * payroll category lists, and single UID links looked up through a predicate. The deduction,
 * employer expense and entitlement helpers add their own results to the same chain. The result is
 * materialised once, so each lookup runs a single time per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class EmployeePayrollDetailsRepositoryCommandHelper
    {
        /// <summary>
        /// The payroll details name existing records: a wages expense account, wage, tax and superannuation categories of those
        /// types (and the deductions, employer expenses and entitlements their helpers check), a tax table, an employment
        /// classification and a superannuation fund; the origin country is a country.
        /// </summary>
        private IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity, IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            IDictionary<Guid, ILookup> accountsMap, EmployeePayrollDetailsDataContext dataContext)
        {
            // ValidateResourcePropertyExists takes a Lazy map, so the map that was passed in is
            // wrapped. The factory only returns that map, so nothing is fetched later.
            var categories = new Lazy<IDictionary<Guid, IPayrollCategoryLookup>>(() => payrollCategoriesMap);
            // A null list gives no results. Each link passes its position i, so an error path can
            // name the element, for example the third wage category at index 2.
            IEnumerable<ValidationResult> Categories(IEnumerable<PayrollCategoryLink> links, string name, params PayrollCategoryType[] types)
                => (links ?? Enumerable.Empty<PayrollCategoryLink>()).SelectMany((link, i) => link.ValidateResourcePropertyExists(categories, types, true, name, i));
            // A missing UID is not an error here; a result appears only when a UID is given and
            // the lookup rejects it. For example, a TaxTable UID for which GetTaxTableIdByUid
            // returns null gives one Invalid_Link at "Tax.TaxTable.UID".
            IEnumerable<ValidationResult> Link(Guid? uid, Func<Guid, bool> exists, string path)
                => uid.HasValue && !exists(uid.Value) ? new[] { new ValidationResult(ValidationErrorCodes.Invalid_Link, path) } : Enumerable.Empty<ValidationResult>();

            // The order of the concatenation fixes the order of the errors. A missing section
            // (Wage, Tax or Superannuation null) adds nothing because of the null-conditional
            // reads. The single tax category is checked as one link at index 0. ToList forces
            // every lazy check to run here.
            return Link(apiEntity.Wage?.WagesExpenseAccount?.UID, accountsMap.ContainsKey, "Wage.WagesExpenseAccount.UID")
                .Concat(Categories(apiEntity.Wage?.WageCategories, "Wage.WageCategories", PayrollCategoryType.Wage))
                .Concat(apiEntity.Tax?.TaxCategory == null ? Enumerable.Empty<ValidationResult>()
                    : apiEntity.Tax.TaxCategory.ValidateResourcePropertyExists(categories, new[] { PayrollCategoryType.Tax }, true, "Tax.TaxCategory", 0))
                .Concat(Categories(apiEntity.Superannuation?.SuperannuationCategories, "Superannuation.SuperannuationCategories",
                    PayrollCategoryType.SuperannuationExpense, PayrollCategoryType.SuperannuationDeductionBeforeTax, PayrollCategoryType.SuperannuationDeductionAfterTax))
                .Concat(_deductionHelper.Validate(apiEntity, payrollCategoriesMap, dataContext))
                .Concat(_employerExpenseHelper.Validate(apiEntity, payrollCategoriesMap, dataContext))
                .Concat(_entitlementsHelper.Validate(apiEntity, payrollCategoriesMap, dataContext))
                .Concat(Link(apiEntity.Tax?.TaxTable?.UID, uid => dataContext.GetTaxTableIdByUid(uid) != null, "Tax.TaxTable.UID"))
                .Concat(Link(apiEntity.EmploymentClassification?.UID, uid => dataContext.GetClassificationByUid(uid) != null, "EmploymentClassification.UID"))
                .Concat(Link(apiEntity.Superannuation?.SuperannuationFund?.UID, uid => dataContext.GetSuperFundIdByUid(uid) != null, "Superannuation.SuperannuationFund.UID"))
                .Concat(OriginCountryValidator.Validate(apiEntity.OriginCountry, apiEntity.OriginCountrySpecified, nameof(EmployeePayrollDetails.OriginCountry)))
                .ToList();
        }
    }
}
