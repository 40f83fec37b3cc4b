/*
 * Checks identifier strings by counting their hyphen-separated parts, and throws a
 * ValidationException naming the property chosen by the expression when the count is wrong.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.Utilities.Reflection;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
	internal static class ValidationExtensions
	{
		//Bank account format = BranchCode-AccountCode-Suffix
		public static void ValidateBankAccountFormatAustralia<T>(this  string bankAccount,
			Expression<Func<T, string>> getPropertyName)
		{

			// Needs exactly three parts, so "062-000-12" passes while "062000-12" gives two parts
			// and fails.
			if (bankAccount.Maybe(a => a.Split('-').Length != 3, true))
			{
				var validationResult = new ValidationResult(ValidationErrorCodes.ValueIsInvalid,
					ObjectDescriber.GetName(getPropertyName));
				throw new ValidationException(new[] { validationResult });
			}

		}

		//Account Id should be in the format of Display ID-Number
		public static void ValidateAccountIdFormat<T>(this string id,
			Expression<Func<T, string>> getPropertyName)
		{
			// Needs exactly two parts, so "1-1100" passes and "1-1100-01" fails, and it reports a
			// different error code from the bank check.
			if (id.Maybe(a => a.Split('-').Length != 2, true))
			{
				var validationResult = new ValidationResult(ValidationErrorCodes.ReferenceIsInvalid,
					ObjectDescriber.GetName(getPropertyName));
				throw new ValidationException(new[] { validationResult });
			}
		}
	}
}
