/*
 * Checks the query parameters of a report request and turns each failed check into a
 * ValidationResult built with the AsError, WithSeverity, WithMessage, AndDetails and AsResult
 * chain; a passed check yields null. ValidateQueryParameters runs the private checks in a fixed
 * order. The presence check runs first and stops the run with its single error, then the GUID and
 * date checks each add their own error. ValidateAccountId stands apart and checks a numeric id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class BankReconciliationReportValidator : IBankReconciliationReportValidator
    {
        public ValidationResult ValidateAccountId(int accountId)
        {
            const string invalidIdDetails = "";
            const string invalidIdMessage = "Account Guid must be valid";

            // Any id of 0 or below fails, so 0 gives an error and 1 gives null.
            if (accountId < 1)
            {
                return (ValidationErrorCodes.AccountUidInvalid).AsError().WithSeverity(Severity.Error).WithMessage(invalidIdMessage).AndDetails(invalidIdDetails).AsResult();
            }
            return null;
        }

        private ValidationResult AreRequiredParametersProvided(string asOfDate, string accountGuid)
        {
            const string invalidRequestDetails = "";
            const string invalidRequestMessage = "asOfDate, accountUID is required";

            // Whitespace-only values pass here because IsNullOrEmpty only rejects null and "", and
            // they then fail the later parse checks instead.
            if (string.IsNullOrEmpty(asOfDate) || string.IsNullOrEmpty(accountGuid))
            {
                return (ValidationErrorCodes.RequiredQueryParameterNotProvided).AsError().WithSeverity(Severity.Error).WithMessage(invalidRequestMessage).AndDetails(invalidRequestDetails).AsResult();
            }
            return null;
        }

        private ValidationResult ValidateAccountGuidQueryParameter(string accountGuid)
        {
            const string invalidIdDetails = "";
            const string invalidIdMessage = "Account Guid must be valid";

            // Returns no error for a missing value because presence is checked first in
            // ValidateQueryParameters; called alone, this method lets a missing GUID through.
            if (string.IsNullOrEmpty(accountGuid))
            {
                return null;
            }

            Guid accountGuidAsGuid;
            bool isValid = Guid.TryParse(accountGuid, out accountGuidAsGuid);
            if (!isValid)
            {
                return (ValidationErrorCodes.AccountUidInvalid).AsError().WithSeverity(Severity.Error).WithMessage(invalidIdMessage).AndDetails(invalidIdDetails).AsResult();
            }
            return null;
        }

        private ValidationResult ValidateDateFormat(string stringDate)
        {
            const string invalidDateDetails = "";
            const string invalidDateMessage = "Date should be valid and in yyyy-mm-dd format";
            DateTime parsedDate;

            // Exact match with the invariant culture and no styles, so surrounding whitespace, a
            // one-digit month or day, or a day past the end of its month all fail.
            bool isValid = DateTime.TryParseExact(stringDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out parsedDate);

            if (!isValid)
            {
                return ValidationErrorCodes.InvalidDateFormat.AsError().WithSeverity(Severity.Error).WithMessage(invalidDateMessage)
                    .AndDetails(invalidDateDetails).AsResult();
            }
            return null;
        }

        public IEnumerable<ValidationResult> ValidateQueryParameters(string asOfDate, string accountGuid)
        {
            var validationResult = new List<ValidationResult>();

            // Returning here keeps the format checks from running on a missing value and reporting
            // a second, misleading error.
            ValidationResult firstResult = AreRequiredParametersProvided(asOfDate, accountGuid);
            if (firstResult != null)
            {
                validationResult.Add(firstResult);
                return validationResult;
            }
            // The GUID and date checks run independently, so bad values in both give two results,
            // with the GUID error first.
            firstResult = ValidateAccountGuidQueryParameter(accountGuid);
            if (firstResult != null)
            {
                validationResult.Add(firstResult);
            }
            firstResult = ValidateDateFormat(asOfDate);
            if (firstResult != null)
            {
                validationResult.Add(firstResult);
            }

            // An empty list, never null, means every check passed.
            return validationResult;
        }
    }
}
