/*
 * Turns the string query parameters of a report request into ValidationResult errors, each built
 * with the same AsError, WithSeverity(Critical), WithMessage, AndDetails("") and AsResult chain.
 * ValidateQueryParameters is the entry point. It first checks that the four required values are
 * present and stops there if any is missing. Otherwise it runs the account GUID, date,
 * yearEndAdjust, period and basis checks and keeps every failure. Each private check returns null
 * for a pass and one result for a failure, and the two value lists are shared lookups for the
 * period and basis checks. ValidateGstAccountId stands apart and checks an integer account id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class NzgstReportValidator : INzgstReportValidator
    {
        /// <summary>
        /// Allowed reportingPeriod values, all in lower case because the check lowercases the input
        /// first, so "6M" matches "6m".
        /// </summary>
        private readonly List<string> _reportingPeriodValues = new List<string>
        {
            "1m",
            "2m",
            "6m"
        };

        /// <summary>
        /// Allowed reportingBasis values; "Cash" or "HYBRID" pass after lowercasing, while anything
        /// else, such as "accrual", fails.
        /// </summary>
        private readonly List<string> _reportingBasisValues = new List<string>
        {
            "invoice",
            "cash",
            "hybrid"
        };

        /// <summary>
        /// Returns null when accountId is 1 or more, and one Critical Invalid_Account_Uid result
        /// for zero or any negative id, so callers test for null rather than for an empty
        /// collection.
        /// </summary>
        public ValidationResult ValidateGstAccountId(int accountId)
        {
            if (accountId < 1)
            {
                return ValidationErrorCodes.Invalid_Account_Uid.AsError()
                    .WithSeverity(Severity.Critical)
                    .WithMessage("Account Guid must be valid")
                    .AndDetails("")
                    .AsResult();
            }
            return null;
        }


        public IEnumerable<ValidationResult> ValidateQueryParameters(string endDate, string yearEndAdjust, string reportingPeriod, string reportingBasis, string gstInputAccountGuid, string gstOutputAccountGuid)
        {
            var results = new List<ValidationResult>();
            // Presence is checked first because the later checks call ToLower on these strings or
            // parse them, and ToLower would throw on null.
            ValidationResult requiredParametersResult = AreRequiredParametersProvided(endDate, yearEndAdjust, reportingPeriod, reportingBasis);

            // When any required value is missing, the list holds just this one result and none of
            // the format checks run.
            if (requiredParametersResult != null)
            {
                results.Add(requiredParametersResult);
                return results;
            }

            // Both account GUIDs are optional: a null or empty value passes, and only a value that
            // is present but cannot be parsed adds an error.
            ValidationResult gstInputAccountGuidResult = ValidateAccountGuidQueryParameter(gstInputAccountGuid);
            if (gstInputAccountGuidResult != null)
            {  
                results.Add(gstInputAccountGuidResult);
            }

            ValidationResult gstOutputAccountGuidResult = ValidateAccountGuidQueryParameter(gstOutputAccountGuid);
            if (gstOutputAccountGuidResult != null)
            {
                results.Add(gstOutputAccountGuidResult);
            }

            // Unlike the early return above, every check from here on runs, so one request can get
            // several errors; a bad date plus a period of "3m" gives two results, and an empty
            // list means every check passed.
            ValidationResult dateStringResult = ValidateDateFormat(endDate);
            if (dateStringResult != null)
            {
                results.Add(dateStringResult);
            }

            ValidationResult  yearEndResult = ValidateYearEndAdjust(yearEndAdjust);
            if (yearEndResult != null)
            {
                results.Add(yearEndResult);
            }

            ValidationResult reportingPeriodResult = ValidateReportingPeriod(reportingPeriod);

            if (reportingPeriodResult != null)
            {
                results.Add(reportingPeriodResult);
            }

            ValidationResult reportingBasisResult = ValidateReportingBasis(reportingBasis);

            if (reportingBasisResult != null)
            {
                results.Add(reportingBasisResult);
            }

            return results;
        }

        private ValidationResult ValidateYearEndAdjust(string yearEndAdjust)
        {
            // The match ignores case, so "True" and "FALSE" pass while "1" or "yes" fail.
            if (yearEndAdjust.ToLower().Equals("true") || yearEndAdjust.ToLower().Equals("false"))
            {
                return null;
            }

            return ValidationErrorCodes.YearEndAdjust_Must_Be_Boolean.AsError()
                        .WithSeverity(Severity.Critical)
                        .WithMessage("yearEndAdjust must be either true or false")
                        .AndDetails("")
                        .AsResult();
        }

        private ValidationResult ValidateReportingBasis(string reportingBasisString)
        {
            if (!_reportingBasisValues.Contains(reportingBasisString.ToLower()))
            {
                return ValidationErrorCodes.ReportingBasis_Value_Not_Valid.AsError()
                            .WithSeverity(Severity.Critical)
                            .WithMessage("reportingBasis should be Invoice or Cash or Hybrid")
                            .AndDetails("")
                            .AsResult();
            }

            return null;
        }

        private ValidationResult ValidateReportingPeriod(string reportingPeriodString)
        {
            if (!_reportingPeriodValues.Contains(reportingPeriodString.ToLower()))
            {
                return ValidationErrorCodes.ReportingPeriod_Value_Not_Valid.AsError()
                    .WithSeverity(Severity.Critical)
                    .WithMessage("reportingPeriod should be 1m or 2m or 6m")
                    .AndDetails("")
                    .AsResult();
            }

            return null;
        }

        /// <summary>
        /// Null and the empty string both count as missing; a value made only of whitespace counts
        /// as provided and is left to the format checks.
        /// </summary>
        private ValidationResult AreRequiredParametersProvided(string endDate, string yearEndAdjust, string reportingPeriod, string reportingBasis)
        {
            if (string.IsNullOrEmpty(endDate) ||
                string.IsNullOrEmpty(yearEndAdjust) ||
                string.IsNullOrEmpty(reportingPeriod) ||
                string.IsNullOrEmpty(reportingBasis))
            {
                return ValidationErrorCodes.Required_Nzgst12Period_Params_Missing.AsError()
                    .WithSeverity(Severity.Critical)
                    .WithMessage("endDate, yearEndAdjust, reportingPeriod, reportingBasis are required")
                    .AndDetails("")
                    .AsResult();
            }

            return null;
        }

        private ValidationResult ValidateAccountGuidQueryParameter(string accountGuid)
        {            
            if (string.IsNullOrEmpty(accountGuid))
            {
                return null;
            }
          
            // Any format that Guid.TryParse accepts passes; only the success flag matters and the
            // parsed value is discarded.
            if (!Guid.TryParse(accountGuid, out _))
            {
                return ValidationErrorCodes.Invalid_Account_Uid.AsError()
                    .WithSeverity(Severity.Critical)
                    .WithMessage("Account Guid must be valid")
                    .AndDetails("")
                    .AsResult();
            }

            return null;
        }

        private ValidationResult ValidateDateFormat(string stringDate)
        { 
            // The date is parsed exactly against this pattern with the invariant culture, so a
            // month or day written without its leading zero, trailing time text, or a day that
            // does not exist in that month all fail.
            const string validDateFormat = "yyyy-MM-dd";

            if (!DateTime.TryParseExact(stringDate, validDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                {
                    return ValidationErrorCodes.Nzgst_Date_Not_Valid.AsError()
                        .WithSeverity(Severity.Critical)
                        .WithMessage("Date should be valid and in yyyy-mm-dd format")
                        .AndDetails("")
                        .AsResult();
                }
            }

            return null;
        }
    }
}
