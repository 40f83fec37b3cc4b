using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    /// <summary>
    /// The rules of the lines of sale orders and quotes, and the link checks of the quote command helpers: a line is of a
    /// known kind, a header or subtotal line carries no amount, a transaction line names what it charges (an account, an
    /// item or an activity) and what it names is the company file's.
    /// </summary>
    public static class SaleLineValidation
    {
        /// <summary>A line of no known kind (Type None or not given) cannot be saved.</summary>
        public static IEnumerable<ValidationResult> ValidateLineType(bool isKnown, int index)
        {
            if (!isKnown)
                yield return new ValidationResult(ValidationErrorCodes.LineTypeInvalid, $"Lines[{index}].Type", Severity.Error,
                    $"Lines[{index}].Type must be Transaction, Header or SubTotal.");
        }

        /// <summary>A header or subtotal line has no amount of its own.</summary>
        public static IEnumerable<ValidationResult> ValidateNoAmount(bool isHeaderOrSubTotal, decimal total, int index)
        {
            if (isHeaderOrSubTotal && total != 0m)
                yield return new ValidationResult(ValidationErrorCodes.LineAmountNotAllowed, $"Lines[{index}].Total", Severity.Error,
                    $"Lines[{index}] is a header or subtotal line and cannot have a Total.");
        }

        /// <summary>A transaction line must name what it charges (its account, item or activity).</summary>
        public static IEnumerable<ValidationResult> ValidateRequired(bool isTransaction, object link, string path)
        {
            if (isTransaction && link == null)
                yield return new ValidationResult(ValidationErrorCodes.ValueRequired, path, Severity.Error, $"{path} is required.");
        }

        /// <summary>The account and job a transaction line names must be the company file's (the account is required).</summary>
        public static IEnumerable<ValidationResult> ValidateAccountAndJob(bool isTransaction, AccountLink account, JobLink job,
            IDictionary<Guid, ILookup> accounts, IDictionary<Guid, ILookup> jobs, int index)
        {
            return ValidateRequired(isTransaction, account, $"Lines[{index}].Account.UID")
                .Concat(AccountValidator.ValidateNonNullAccountExists(account, accounts, $"Lines[{index}].Account.UID"))
                .Concat(JobValidator.ValidateNonNullJobExists(job, jobs, $"Lines[{index}].Job.UID"));
        }

        public static IEnumerable<ValidationResult> ValidateNonNullCardExists(this CardLink link, Func<Guid, int?> getCardId, string fullPath)
            => ContactValidator.ValidateNonNullCardExists(link, getCardId, fullPath);

        public static IEnumerable<ValidationResult> ValidateNonNullCategoryExists(this CategoryLink link, Func<Guid, int?> getCategoryId, string fullPath)
            => CategoryValidator.ValidateNonNullCategoryExists(link, getCategoryId, fullPath);

        public static IEnumerable<ValidationResult> ValidateNonNullTaxCodeExists(this TaxCodeLink link, Func<Guid, int?> getTaxCodeId, string fullPath)
            => TaxCodeValidator.ValidateNonNullTaxCodeExists(link, getTaxCodeId, fullPath);

        public static IEnumerable<ValidationResult> ValidateNonDuplicateRowIds(this IEnumerable<LineRowVersion> lines, string fullPath)
            => HuxleyMappingValidator.ValidateNonDuplicateRowIds(lines, fullPath);

        /// <summary>A quote line is of a known kind.</summary>
        public static IEnumerable<ValidationResult> ValidateQuoteLines(this QuoteLine line, int index)
            => line == null
                ? new[] { new ValidationResult(ValidationErrorCodes.ValueRequired, $"Lines[{index}]") }
                : ValidateLineType(line.Type != QuoteLineType.None, index);

        /// <summary>A header or subtotal quote line carries no amount.</summary>
        public static IEnumerable<ValidationResult> ValidateLines(this QuoteLine line, int index)
            => line == null ? Enumerable.Empty<ValidationResult>()
                : ValidateNoAmount(line.Type == QuoteLineType.Header || line.Type == QuoteLineType.Subtotal, line.Total, index);
    }
}
