/*
 * Checks that a payment method name can be resolved through a lookup delegate from the caller,
 * yielding at most one Critical Payment_Method_NotFound result with fullPath as its details.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public static class PaymentMethodValidator
    {
        public static IEnumerable<ValidationResult> ValidatePaymentMethod(string paymentMethod,
            Func<string, int?> getPaymentMethodID, string fullPath)
        {
            // A null, empty or whitespace name counts as no method and passes; because this is an
            // iterator, the delegate runs only when the result is enumerated.
            if (string.IsNullOrWhiteSpace(paymentMethod))
            {
               yield break;
            }

            if (getPaymentMethodID(paymentMethod) == null)
            {
                yield return ValidationErrorCodes.Payment_Method_NotFound
                    .AsError()
                    .WithMessage(@"Then specified payment method '{0}' could not be found.", paymentMethod)
                    .AndDetails(fullPath)
                    .WithSeverity(Severity.Critical)
                    .AsResult();
            }
        }
    }
}
