using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// Checks of the amounts of a request's lines; lines names the lines (their path), the description the kind of line.
    /// </summary>
    public static class ValidationHelpers
    {
        /// <summary>A line's amount must be more than zero.</summary>
        public static IEnumerable<ValidationResult> ValidatePositiveNonZeroLineAmount<T, TLine>(TLine line, int index, decimal amount,
            Expression<Func<T, IEnumerable<TLine>>> lines, ValidationErrorCodes errorCode, string description)
        {
            // A null line is skipped. Zero fails as well as negative amounts. The path points at
            // the line, not at the amount field.
            if (line != null && amount <= 0m)
            {
                yield return new ValidationResult(errorCode, JSonPath.PathFor(lines, index), Severity.Error,
                    $"The amount of {description} Line[{index}] must be more than zero");
            }
        }

        /// <summary>A line's foreign amount, when given, must be more than zero.</summary>
        public static IEnumerable<ValidationResult> ValidateForeignPositiveNonZeroLineAmount<T, TLine>(TLine line, int index, decimal? amount,
            Expression<Func<T, IEnumerable<TLine>>> lines, ValidationErrorCodes errorCode, string description)
        {
            // A null foreign amount passes, while 0.00 fails the same as a negative value.
            if (line != null && amount.HasValue && amount.Value <= 0m)
            {
                yield return new ValidationResult(errorCode, JSonPath.PathFor(lines, index), Severity.Error,
                    $"The foreign amount of {description} Line[{index}] must be more than zero");
            }
        }
    }
}
