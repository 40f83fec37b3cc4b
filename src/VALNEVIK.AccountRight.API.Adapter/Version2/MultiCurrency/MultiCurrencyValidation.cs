/*
 * Holds two multi-currency checks. One throws a validation error for a company file without
 * multi-currency, and the other compares a nullable decimal, treating null as a match.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2.MultiCurrency
{
    using System.Collections.Generic;

    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Base;

    public static class MultiCurrencyValidation
    {
        public static void ValidateNonMultiCurrencyFile(ApiCompanyFile apiCompanyFile)
        {
                        if (!apiCompanyFile.IsMultiCurrencyFile)
            {
                ValidationErrorCodes validationErrorCodes = ValidationErrorCodes.NotMultiCurrency;
                // The error is reported against the ForeignCurrency field, with the numeric error
                // code as text and status 400.
                throw new ValidationException(new List<ValidationResult>
                {
                    new ValidationResult(Error.CreateError((int)(validationErrorCodes), null, validationErrorCodes.ToMessage(), "ForeignCurrency", Severity.Error, validationErrorCodes.ToString("D"), "400"))
                });
            }
        }

        public static bool IsNullOrValue(this decimal? value, decimal valueToCheck)
        {
            // Null is replaced by the comparison value, so null against 5 gives true, 5 against 5
            // gives true and 3 against 5 gives false.
            return (value ?? valueToCheck) == valueToCheck;
        }
    }
}
