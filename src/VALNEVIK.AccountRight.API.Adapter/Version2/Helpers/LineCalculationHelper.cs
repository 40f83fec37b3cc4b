/*
 * Adjusts a line amount by its tax: tax-exclusive amounts are returned unchanged, while for
 * tax-inclusive documents the tax is added, except for the Import1 and Import2 tax code types,
 * where it is subtracted.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    internal static class LineCalculationHelper
    {
        public static decimal CalculateLineTotal(decimal amount, decimal taxAmount, bool isTaxInclusive, TaxCodeType taxCodeType)
        {
            if (isTaxInclusive)
            {
                if (taxCodeType == TaxCodeType.Import1 || taxCodeType == TaxCodeType.Import2)
                {
                    return amount - taxAmount;
                }
                else
                {
                    return amount + taxAmount;
                }
            }
            else
            {
                return amount;
            }
        }
    }
}
