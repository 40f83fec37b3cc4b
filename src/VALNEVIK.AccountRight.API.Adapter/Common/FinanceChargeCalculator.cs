/*
 * Computes a late-payment charge accruing pro rata per 30-day month on a positive balance, rounded
 * to cents away from zero.
 */
#region

using System;

#endregion

namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    internal static class FinanceChargeCalculator
    {
        public static decimal Calculate(DateTime paymentDate, DateTime balanceDueDate, decimal monthlyChargeRate,
            decimal balanceDue)
        {
            if (balanceDue <= 0)
            {
                return 0;
            }
            var days = (paymentDate.Date - balanceDueDate.Date).Days;
            if (days > 0)
            {
                // Example: 15 days late, rate 2, balance 300 gives 15/30 × 0.02 × 300 = 3.00.
                return Math.Round(days / 30m * (monthlyChargeRate / 100m) * balanceDue, 2, MidpointRounding.AwayFromZero);
            }
            return 0;
        }
    }
}
