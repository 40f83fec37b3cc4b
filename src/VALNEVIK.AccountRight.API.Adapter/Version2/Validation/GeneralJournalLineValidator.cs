/*
 * Checks that every line of a foreign-currency general journal has AmountForeign. Each missing
 * value yields one error whose path names the line index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class GeneralJournalLineValidator
    {
        public static IEnumerable<ValidationResult> ValidateForeignLines(IEnumerable<GeneralJournalLine> lines)
        {
            var validationResults = new List<ValidationResult>();
            // The index is kept so that each error names its line position.
            for (var idx = 0; idx < lines.Count(); idx++)
            {
                if (!lines.ElementAt(idx).AmountForeign.HasValue)
                {
                    validationResults.Add(Error("is required for a foreign currency general journal",
                        idx,
                        nameof(GeneralJournalLine.AmountForeign),
                        ValidationErrorCodes.RequiredField));
                }
            }

            return validationResults;
        }

        private static ValidationResult Error(string template, int idx, string fieldName,
            ValidationErrorCodes errorCode)
        {
            var code = (int) errorCode;
            // For idx 2 this gives "Lines[2].AmountForeign is required for a foreign currency
            // general journal".
            var path = $"Lines[{idx}].{fieldName} {template}";
            // Fully qualified because this class's own Error method hides the Error type here;
            // code and status are passed as strings.
            var error = global::VALNEVIK.AccountRight.API.Core.Base.Error.CreateError(code, null, errorCode.ToMessage(), path, Severity.Auto, $"{code}", "400");
            return new ValidationResult(error);
        }
    }
}
