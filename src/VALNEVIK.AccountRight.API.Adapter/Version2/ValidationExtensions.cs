/*
 * Format checks on account strings, each throwing a ValidationException that names the property
 * taken from the given expression.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal static class ValidationExtensions
    {
        public static void ValidateBankAccountFormatAustralia<T>(this string bankAccount, Expression<Func<T, string>> getPropertyName)
        {
            // Valid only with no hyphen: "123456" passes and "123-456" fails, and a null string
            // fails through the Maybe default of true.
            var invalidBankAccount = bankAccount.Maybe(a => a.Split(new []{'-'}).Length != 1, true);
            if (invalidBankAccount)
            {
                var invalidBankAccountValidation = new ValidationResult(ValidationErrorCodes.BankAccountFormatAustraliaInvalid, ObjectDescriber.GetName(getPropertyName));
                throw new ValidationException(new[] { invalidBankAccountValidation });
            }
        }

        public static void ValidateAccountIdFormat<T>(this string id, Expression<Func<T, string>> getPropertyName)
        {
            // Needs exactly one hyphen: "1-1000" passes, "11000" and "1-10-00" fail, and null
            // fails as well.
            var invalidAccountId = id.Maybe(a => a.Split(new []{'-'}).Length != 2, true);
            if (invalidAccountId)
            {
                var invalidAccountIdValidation = new ValidationResult(ValidationErrorCodes.AccountIdFormatInvalid, ObjectDescriber.GetName(getPropertyName));
                throw new ValidationException(new[] { invalidAccountIdValidation });
            }
        }
    }
}
