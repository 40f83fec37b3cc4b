/*
 * Checks an inventory adjustment line in two ways. First, its amount must equal unit cost times
 * quantity at two decimals. Second, a positive amount needs an account. Each check returns one
 * error or an empty sequence, and a null line passes both.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Validation
{
    public class InventoryAdjustmentLineValidator
    {
        public static IEnumerable<ValidationResult> ValidateAmount(
            InventoryAdjustmentLine adjustmentLine, string fullPath)
        {
            // The check is skipped when quantity and unit cost are both zero, or when Amount or
            // UnitCost is missing. Otherwise both sides are rounded with decimal.Round, which
            // rounds halves to even. For example, quantity 3 at 2.505 gives 7.515, rounded to
            // 7.52, so an amount of 7.52 passes and 7.51 fails.
            if (adjustmentLine is null || (adjustmentLine.Quantity == decimal.Zero && adjustmentLine.UnitCost == decimal.Zero 
                || adjustmentLine.Amount == null || adjustmentLine.UnitCost == null || decimal.Round(adjustmentLine.Amount.Value,2) == decimal.Round(adjustmentLine.UnitCost.Value * adjustmentLine.Quantity,2)))
            {
                return Enumerable.Empty<ValidationResult>();
            }

            var codeValidationResults = new[] {new ValidationResult(ValidationErrorCodes.MismatchFigureAmountBetweenUnitCost, fullPath)};

            return codeValidationResults;
        }

        public static IEnumerable<ValidationResult> ValidateAccount(
            InventoryAdjustmentLine adjustmentLine, string fullPath)
        {
            // The lifted comparison treats a null Amount as not greater than 0, so only a positive
            // amount requires an Account. For example, -5 passes with no account.
            if (adjustmentLine is null || (!(adjustmentLine.Amount > 0) || adjustmentLine.Account != null))
            {
                return Enumerable.Empty<ValidationResult>();
            }
            
            var codeValidationResults = new[]{new ValidationResult(ValidationErrorCodes.NoInventoryAdjustmentLineAccount, fullPath)};
            return codeValidationResults;
        }
    }
}
