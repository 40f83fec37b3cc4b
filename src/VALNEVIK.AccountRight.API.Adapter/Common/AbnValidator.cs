using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    /// <summary>
    /// Checks an Australian Business Number: eleven digits whose weighted sum, after taking one from the first
    /// digit, is a multiple of 89.
    /// </summary>
    public class AbnValidator
    {
        private static readonly int[] Weights = { 10, 1, 3, 5, 7, 9, 11, 13, 15, 17, 19 };

        public bool IsValidAbn(string abn)
        {
            var digits = (abn ?? string.Empty).Where(c => c != ' ').ToArray();
            if (digits.Length != Weights.Length || !digits.All(char.IsDigit))
            {
                return false;
            }

            var sum = digits.Select((c, i) => (c - '0' - (i == 0 ? 1 : 0)) * Weights[i]).Sum();
            return sum % 89 == 0;
        }

        public void thrwoExceptionForInvalidSupplierAbn(string supplierIdentifier)
        {
            throw new ValidationException(new ValidationResult(Error.CreateError((int)ValidationErrorCodes.ValueIsInvalid,
                ValidationResult.ValidationErrorName, $"The ABN of supplier {supplierIdentifier} is not valid", "ABN")));
        }
    }
}
