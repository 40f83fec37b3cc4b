// Stand-in for Huxley's rounding utility: amounts are rounded half away from zero, as money is.
using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class RoundingUtility
    {
        public static decimal Round(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);

        /// <summary>An amount of money rounded to cents.</summary>
        public static decimal RoundCurrency(decimal value) => Round(value, 2);

        /// <summary>An amount of money rounded to cents.</summary>
        public static decimal Round(this decimal value) => RoundCurrency(value);
    }
}
