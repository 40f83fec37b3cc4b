/*
 * Computes a discount as a percentage of a total, rounded to two decimals; for example 200 at rate
 * 12.5 gives 25.00.
 */
#region

using System;
using VALNEVIK.Huxley.Utilities;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    internal static class DiscountCalculator
    {
        public static decimal Calculate(decimal totalAmount, decimal discountRate)
        {
            return
                RoundingUtility.Round(totalAmount *
                                      (Convert.ToDecimal(discountRate) /
                                       Convert.ToDecimal(100)), 2);
        }
    }
}
