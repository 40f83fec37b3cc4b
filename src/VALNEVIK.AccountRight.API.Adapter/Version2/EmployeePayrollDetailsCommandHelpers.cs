/*
 * Declares the contracts through which employee payroll-detail commands check and map
 * superannuation, deduction and employer-expense categories, plus the validation extensions that
 * check category links and entitlements. Validation returns ValidationResult items carrying a
 * member path such as "Entitlements[0].EntitlementCategory.UID"; it does not throw. The category
 * map is passed lazily, so a call that returns early, such as on a null link, never forces the map
 * to be built. A category must be found in the map before its type is checked against the
 * acceptable types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using IEmployeePayrollDetails = VALNEVIK.Huxley.API.Entities.IEmployeePayrollDetails;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>Maps an employee's superannuation fund and superannuation categories onto the payroll details.</summary>
    public interface IEmployeePayrollDetailsSuperannuationCommandHelper
    {
        void Map(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service);
    }

    /// <summary>Checks and maps an employee's deduction categories.</summary>
    public interface IEmployeePayrollDetailsDeductionCommandHelper
    {
        IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity, IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            EmployeePayrollDetailsDataContext dataContext);

        void Map(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service);
    }

    /// <summary>Checks and maps an employee's employer expense categories.</summary>
    public interface IEmployeePayrollDetailsEmployerExpenseCommandHelper
    {
        IEnumerable<ValidationResult> Validate(EmployeePayrollDetails apiEntity, IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap,
            EmployeePayrollDetailsDataContext dataContext);

        void Map(EmployeePayrollDetails apiEntity, IEmployeePayrollDetails huxleyAggregate, EmployeePayrollDetailsDataContext dataContext,
            IDictionary<Guid, IPayrollCategoryLookup> payrollCategoriesMap, IEmployeePayrollDetailsService service);
    }

    /// <summary>The names of the payroll details' members in the paths of validation errors.</summary>
    internal static class Settings
    {
        internal static class ApiName
        {
            /// <summary>
            /// nameof keeps the path segment equal to the property name "Entitlements" if that
            /// property is renamed.
            /// </summary>
            public const string Entitlements = nameof(EmployeePayrollDetails.Entitlements);
        }
    }

    /// <summary>Checks of the payroll categories an employee's payroll details name.</summary>
    internal static class EmployeePayrollDetailsValidationExtensions
    {
        /// <summary>
        /// The category at index <paramref name="index"/> of the member <paramref name="name"/> exists and is of an acceptable type;
        /// a null link is an error when required.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidateResourcePropertyExists(this PayrollCategoryLink link, Lazy<IDictionary<Guid, IPayrollCategoryLookup>> payrollCategoriesMap,
            PayrollCategoryType[] acceptableTypes, bool required, string name, int index)
        {
            // For example, name "Deductions" and index 2 give "Deductions[2]", and the UID errors
            // below then go to "Deductions[2].UID".
            var path = $"{name}[{index}]";
            // A missing link is an error only when required is set; otherwise it yields nothing
            // and the map is not touched.
            if (link == null)
            {
                return required ? new[] { new ValidationResult(ValidationErrorCodes.Required, path) } : Enumerable.Empty<ValidationResult>();
            }

            var uidPath = path + "." + nameof(PayrollCategoryLink.UID);
            // ToList runs the existence check once, so Any and the returned sequence see the same
            // results.
            var missing = PayrollCategoryValidator.ValidateNonNullPayrollCategoryExists(link, payrollCategoriesMap, uidPath).ToList();
            // The acceptability check runs only when the category was found, because its lambda
            // reads the map with the indexer, which throws for a Uid the map does not hold.
            return missing.Any()
                ? missing
                : PayrollCategoryValidator.ValidatePayrollCategoryIsAcceptable(link, uid => payrollCategoriesMap.Value[uid], acceptableTypes, uidPath);
        }

        /// <summary>An entitlement names an existing entitlement category and carries over no negative hours.</summary>
        public static IEnumerable<ValidationResult> AreFieldsValid(this EmployeeEntitlementInfo entitlement, PayrollCategoryType[] acceptableTypes,
            Lazy<IDictionary<Guid, IPayrollCategoryLookup>> payrollCategoriesMap, string path)
        {
            // A null entitlement is not reported at all; there is no required flag as there is for
            // links.
            if (entitlement == null)
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var categoryPath = path + "." + nameof(EmployeeEntitlementInfo.EntitlementCategory);
            var results = new List<ValidationResult>();
            // Errors are collected in one list, so a missing or bad category and a negative
            // carry-over are reported together.
            if (entitlement.EntitlementCategory == null)
            {
                results.Add(new ValidationResult(ValidationErrorCodes.Required, categoryPath));
            }
            else
            {
                var uidPath = categoryPath + "." + nameof(PayrollCategoryLink.UID);
                results.AddRange(PayrollCategoryValidator.ValidateNonNullPayrollCategoryExists(entitlement.EntitlementCategory, payrollCategoriesMap, uidPath));
                // The list was empty when this branch began, so it is still empty only if the
                // existence check found nothing. The type check then reads the map safely.
                if (!results.Any())
                {
                    results.AddRange(PayrollCategoryValidator.ValidatePayrollCategoryIsAcceptable(entitlement.EntitlementCategory, uid => payrollCategoriesMap.Value[uid], acceptableTypes, uidPath));
                }
            }

            // Zero is allowed; only a negative carry-over is out of range. This check runs whether
            // or not the category was valid.
            if (entitlement.CarryOver < 0)
            {
                results.Add(new ValidationResult(ValidationErrorCodes.ValueOutOfRange, path + "." + nameof(EmployeeEntitlementInfo.CarryOver)));
            }

            return results;
        }
    }
}
