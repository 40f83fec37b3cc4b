/*
 * Checks that an employee's standard pay carries details lines for the payroll categories assigned
 * to the employee. This is done either by comparing counts or by looking up a single category by
 * UID. GetDetailsLine finds the matching line and its position. A missing line becomes a
 * MissingPayrollCategory error pointing at the PayrollCategories property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public partial class EmployeeStandardPayValidator
    {
        /// <summary>
        /// Only the sizes of the two collections are compared, not their contents. For example, 4
        /// and 3 give one error, while 3 and 3 give none.
        /// </summary>
        public static IEnumerable<ValidationResult> ValidatePayrollCategoryAllProvided(
            EmployeePayrollDetailsLine[] category, IList<IEmployeePayrollDetailsLineBase> lines)
        {
            var validateAllPayrollProvided = Enumerable.Empty<ValidationResult>();
            if (category.Count() != lines.Count)
            {
                var validationResult = ValidationErrorCodes.MissingPayrollCategory
                                           .AsError().WithSeverity(Severity.Error)
                                           .WithMessage("All payroll categories assigned to the employee must be included on standard pay.")
                                           .AndDetails(JSonPath.PathFor<EmployeeStandardPay, EmployeePayrollDetailsLine[]>(c => c.PayrollCategories))
                    .AsResult();

                validateAllPayrollProvided = validateAllPayrollProvided.Concat(new[] {validationResult});
            }

            return validateAllPayrollProvided;
        }

        /// <summary>
        /// Confirms that the EmployeePayrollDetailsLine for a specific category exists and returns a
        /// validation error if it is not. 
        /// </summary>
        public static IEnumerable<ValidationResult> ValidatePayrollCategoryProvided(
            IPayrollCategoryLookup category, EmployeePayrollDetailsLine[] lines)
        {
            // When lines is null or empty, or no line has the category's UID, Line comes back null
            // and the single-line overload reports it as missing.
            return ValidatePayrollCategoryProvided(GetDetailsLine(lines, category.UID).Line);
        }

        public static IEnumerable<ValidationResult> ValidatePayrollCategoryProvided(EmployeePayrollDetailsLine line)
        {
            // A null line gives a one-element array holding the error. Any other line gives an
            // empty sequence.
            var validation = line == null
                ? new[]
                {
                    new ValidationResult(ValidationErrorCodes.MissingPayrollCategory,
                        JSonPath.PathFor<EmployeeStandardPay, EmployeePayrollDetailsLine[]>(c => c.PayrollCategories), Severity.Error,
                        "All payroll categories assigned to the employee must be included on standard pay.")
                }
                : Enumerable.Empty<ValidationResult>();
            return validation;
        }

        /// <summary>
        /// Finds an EmployeePayrollDetailsLine by category UID. This may be null.
        /// </summary>
        internal static DetailsLine GetDetailsLine(EmployeePayrollDetailsLine[] lines, Guid categoryUid)
        {
            // A null or empty array returns Index -1 and a null Line without searching.
            if (lines == null || !lines.Any())
            {
                return new DetailsLine
                {
                    Index = -1,
                    Line = null
                };
            }
            // Line and Index come from two separate scans with the same predicate, which reads
            // PayrollCategory.UID on every line it visits. FirstOrDefault gives null when nothing
            // matches.
            var line = lines.FirstOrDefault(c => c.PayrollCategory.UID == categoryUid);
            var index = lines.FirstIndexOf(c => c.PayrollCategory.UID == categoryUid);
            return new DetailsLine
            {
                Index = index,
                Line = line
            };
        }
    }
}
