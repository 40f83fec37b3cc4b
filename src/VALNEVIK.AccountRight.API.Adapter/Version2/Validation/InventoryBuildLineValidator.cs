/*
 * Checks that an inventory build line's Amount matches UnitCost × Quantity to two decimal places.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public static class InventoryBuildLineValidator
    {
        public static IEnumerable<ValidationResult> ValidateAmount(InventoryBuildLine buildLine,
            string fullPath)
        {
            // A null line, Amount or UnitCost skips both tests and falls to the mismatch error.
            if ((buildLine?.Amount != null) && (buildLine.UnitCost != null))
            {
                if ((buildLine.Quantity == 0M) && (buildLine.UnitCost == 0M) && (buildLine.Amount == 0M))
                    return Enumerable.Empty<ValidationResult>();
                // Both sides are rounded to two decimals. For example, unit cost 1.333 × quantity
                // 3 = 3.999, which rounds to 4.00, so an amount of 4 passes.
                if (decimal.Round(buildLine.Amount.Value, 2) ==
                    decimal.Round(buildLine.UnitCost.Value*buildLine.Quantity, 2))
                    return Enumerable.Empty<ValidationResult>();
            }

            return new[]
            {
                new ValidationResult(ValidationErrorCodes.InventoryBuildLineAmountMismatch,
                    fullPath)
            };
        }
    }
}
