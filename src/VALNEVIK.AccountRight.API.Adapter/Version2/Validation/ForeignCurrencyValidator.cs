/*
 * Checks currency references and exchange rates; each method returns null when valid, or one
 * ValidationResult carrying an error code, a message and the given property name.
 */
using System;
using JetBrains.Annotations;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class ForeignCurrencyValidator
    {
        [CanBeNull]
        public static ValidationResult ValidateGuid(
            [CanBeNull] CurrencyFieldsQueryEntity entity,
            Guid guid,
            string propertyName)
        {
            // The caller looks up the entity by guid; null means no currency with that UID exists.
            return entity == null
                ? new ValidationResult(Error.CreateError((int)ValidationErrorCodes.FrgnCurrCurrencyNotFoundGuid,
                    $"Currency with UID of '{guid}' cannot be found.", propertyName))
                : null;
        }

        [CanBeNull]
        public static ValidationResult ValidateCode(
            [CanBeNull] CurrencyFieldsQueryEntity entity,
            string currencyCode,
            string propertyName)
        {
            // A blank code passes. Otherwise the check fails when the entity is null or its Code
            // differs by ordinal, case-sensitive comparison, so "usd" against "USD" fails.
            return (string.IsNullOrWhiteSpace(currencyCode) == false) && (entity?.Code != currencyCode)
                ? new ValidationResult(Error.CreateError((int)ValidationErrorCodes.FrgnCurrCurrencyNotFoundCode,
                    $"Currency with Code of '{currencyCode}' cannot be found.", propertyName))
                : null;
        }

        [CanBeNull]
        public static ValidationResult ValidateExchangeRate(
            decimal? exchangeRate,
            string propertyName)
        {
            // Null passes; 0 and negative rates fail, while 0.5 passes.
            return (exchangeRate != null) && (exchangeRate <= 0)
                ? new ValidationResult(Error.CreateError((int)ValidationErrorCodes.FrgnCurrExchangeRateNonPositive,
                    "Currency exchange rate should be a positive numeric value.", propertyName))
                : null;
        }
    }
}
