/*
 * Flags an income stream only when it is marked as specified and holds a value outside the
 * IncomeStream enum's defined members.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public static class IncomeStreamValidator
    {
        public static IEnumerable<ValidationResult> Validate(IncomeStream? incomeStream, bool incomeStreamSpecified, string fullPath)
        {
            // Unspecified or null values pass without further checks.
            if (!incomeStreamSpecified || !incomeStream.HasValue)
            {
                return Enumerable.Empty<ValidationResult>();
            }
            // IsDefined rejects values cast from integers that name no member.
            return System.Enum.IsDefined(typeof (IncomeStream), incomeStream.Value)
                       ? Enumerable.Empty<ValidationResult>()
                       : new[] { new ValidationResult(ValidationErrorCodes.InvalidIncomeStream, fullPath) };
        }
    }
}
