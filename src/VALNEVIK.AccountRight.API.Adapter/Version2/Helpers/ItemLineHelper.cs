/*
 * Turns the quantity, unit price, discount percent and total supplied on an API item line into
 * stored line amounts, with one path for local-currency lines and one for foreign-currency lines.
 * CalculateAmount first lets AdjustApiAmount fill in whichever API value is missing and reject an
 * inconsistent set. CalculateFXAmount instead recomputes both totals from the foreign price and
 * exchange rate through CalculateApiLineTotalAmountForForeignTxn. Both paths then resolve the tax
 * code, copy the values onto the model and hand the line to the tax service. For tax-inclusive
 * documents the exclusive unit amount comes from GetExclusiveUnitAmount.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItem;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateItemModel;
using VALNEVIK.AccountRight.API.Adapter.Version2.MultiCurrency;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain.Validation;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts.Interfaces;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Utilities;
using System;


namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    public static class ItemLineHelper
    {
        /// <summary>
        /// Completes the API amounts in place so that total = quantity × unit price × (1 −
        /// discount/100), to two decimals, then checks that equation; each derivation step only
        /// fills a value that is still zero or null, so values supplied by the caller are kept and
        /// only verified.
        /// </summary>
        internal static void AdjustApiAmount<T, TItemLine, TApiLine>(ICalculateItemLineModel<T, TItemLine, TApiLine> itemLine)
        {
            // A line with every value at zero needs nothing; a null discount is not equal to zero
            // here, so a line with a null discount and other values at zero carries on through the
            // steps below.
            if ((itemLine.ApiTotal == 0) && (itemLine.ApiQuantity == 0) && (itemLine.ApiUnitPrice == 0)
                && itemLine.ApiDiscountPercent == 0)
            {
                return;
            }

            // Example: quantity 3, price 10 and discount 10 give 3 × 10 × 0.9 = 27.00; a null
            // discount counts as no discount.
            if (itemLine.ApiTotal == 0)
            {
                itemLine.ApiTotal =
                    Math.Round(
                        itemLine.ApiQuantity * itemLine.ApiUnitPrice * (1 - (itemLine.ApiDiscountPercent ?? 0m) / 100m), 2,
                        MidpointRounding.AwayFromZero);
            }

            // At a full discount the total is zero whatever the price, so price or quantity cannot
            // be derived from it, and the consistency check below is skipped.
            if (itemLine.ApiDiscountPercent == 100)
            {
                return;
            }

            if (itemLine.ApiUnitPrice == 0 && itemLine.ApiQuantity != 0)
            {
                // Back-solves the price: total 27, quantity 3 and discount 10 give 27 / (3 × 0.9)
                // = 10; this result is not rounded.
                itemLine.ApiUnitPrice = itemLine.ApiTotal /
                                         (itemLine.ApiQuantity * (1 - (itemLine.ApiDiscountPercent ?? 0m) / 100m));
            }

            if (itemLine.ApiQuantity == 0 && itemLine.ApiUnitPrice != 0)
            {
                itemLine.ApiQuantity = itemLine.ApiTotal /
                                        (itemLine.ApiUnitPrice * (1 - (itemLine.ApiDiscountPercent ?? 0m) / 100m));
            }

            // Only a null discount is derived, and an explicit 0 is kept; total 27, quantity 3 and
            // price 10 give (1 − 27/30) × 100 = 10.00.
            if (itemLine.ApiDiscountPercent == null && itemLine.ApiQuantity != 0 && itemLine.ApiUnitPrice != 0)
            {
                itemLine.ApiDiscountPercent =
                    Math.Round((1 - itemLine.ApiTotal / (itemLine.ApiQuantity * itemLine.ApiUnitPrice)) * 100, 2,
                        MidpointRounding.AwayFromZero);
            }

            // Both sides are compared after two-decimal rounding, so derived values with more
            // decimals still pass; a mismatch fails the request with an error naming the line
            // index.
            if (Math.Round(itemLine.ApiTotal, 2, MidpointRounding.AwayFromZero) !=
                Math.Round(itemLine.ApiQuantity * itemLine.ApiUnitPrice * (1 - (itemLine.ApiDiscountPercent ?? 0m) / 100m), 2,
                    MidpointRounding.AwayFromZero))
            {
                throw new ValidationException(new[] { ValidationErrorCodes.LINE_INVALID_FORM.AsError().AndDetails($"Lines[{itemLine.LineIndex}]").AsResult() });
            }
        }

        /// <summary>
        /// Unlike AdjustApiAmount, this overwrites both totals from quantity, foreign unit price
        /// and discount rather than checking a supplied total.
        /// </summary>
        internal static void CalculateApiLineTotalAmountForForeignTxn<T, TItemLine, TApiLine>(ICalculateFXItemLineModel<T, TItemLine, TApiLine> itemLine)
        {
            // For a zero line (zero quantity and discount, with IsNullOrValue(0) holding for the
            // foreign price) both totals are set to zero, and no rounding or exchange-rate
            // division runs.
            if (itemLine.ApiQuantity == 0 && (itemLine.ApiUnitPriceForeign).IsNullOrValue(0) && (itemLine.ApiDiscountPercent == 0))
            {
                itemLine.ApiTotalForeign = 0;
                itemLine.ApiTotal = 0;
                return;
            }

            // Step 1: Calculate the TotalAmountForeign
            var discountPercent = 1 - (itemLine.ApiDiscountPercent ?? 0) / 100;
            // The local total divides the foreign total by the rate: quantity 2, foreign price 50,
            // no discount and rate 0.8 give 100.00 foreign and 125.00 local, each rounded to two
            // decimals.
            itemLine.ApiTotalForeign =
               Math.Round(
                   itemLine.ApiQuantity * (itemLine.ApiUnitPriceForeign ?? 0) * discountPercent, 2,
                   MidpointRounding.AwayFromZero);

            // Step 2: Calculate the TotalAmount
            itemLine.ApiTotal = Math.Round((itemLine.ApiTotalForeign ?? 0) / (itemLine.CurrencyExchangeRate ?? 0), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Foreign-currency counterpart of CalculateAmount: the model's total repeats the same
        /// foreign-total ÷ rate division as ApiTotal, and unit amounts converted to local currency
        /// are rounded to six decimals instead of two.
        /// </summary>
        public static void CalculateFXAmount<T, TItemLine, TApiLine>(ICalculateFXItemLineModel<T, TItemLine, TApiLine> itemLineModel, bool isTaxInclusive,
            TaxCodeLookup taxCodeLookup, Huxley.API.Services.Accounting.ITaxLocalOnlyService<T> service,
            Huxley.API.Services.Accounting.ITaxServiceLocal taxService)
        {
            CalculateApiLineTotalAmountForForeignTxn(itemLineModel);
            var taxCode = itemLineModel.ApiTaxCode == null ? null :
              taxCodeLookup.GetTaxCode<InvoiceItemLine>(itemLineModel.ApiTaxCode.UID, line => line.TaxCode.UID);

            itemLineModel.UnitCount = itemLineModel.ApiQuantity;
            itemLineModel.PercentDiscount = itemLineModel.ApiDiscountPercent ?? 0;
            itemLineModel.TotalAmountForeign = itemLineModel.ApiTotalForeign ?? 0;

            itemLineModel.TotalAmount.Value = Math.Round(((itemLineModel.ApiTotalForeign ?? 0) / (itemLineModel.CurrencyExchangeRate ?? 0)), 2,
               MidpointRounding.AwayFromZero);

            if (isTaxInclusive)
            {
                // In tax-inclusive mode the API unit price is read as the inclusive foreign price;
                // the tax service is given the foreign total, and the exclusive foreign unit
                // amount is then converted with the same rate.
                itemLineModel.UnitAmountInclusiveForeign = itemLineModel.ApiUnitPriceForeign;
                itemLineModel.UnitAmountInclusive = Math.Round((itemLineModel.UnitAmountInclusiveForeign ?? 0) / (itemLineModel.CurrencyExchangeRate ?? 0),
                    6, MidpointRounding.AwayFromZero);

                service.SetTaxLocally(itemLineModel.Parent, itemLineModel.LineIndex, taxCode,
                    (itemLineModel.TotalAmountForeign ?? 0), taxCodeLookup.TaxCodes);

                itemLineModel.UnitAmountForeign = GetExclusiveUnitAmount(taxCode, taxService, itemLineModel.UnitCount, itemLineModel.PercentDiscount,
                    (itemLineModel.TotalAmountForeign ?? 0), (itemLineModel.UnitAmountInclusiveForeign ?? 0));
                itemLineModel.UnitAmount.Value = Math.Round((itemLineModel.UnitAmountForeign ?? 0) / (itemLineModel.CurrencyExchangeRate ?? 0), 6,
                    MidpointRounding.AwayFromZero);
            }
            else
            {
                // In tax-exclusive mode the API price is the exclusive foreign price, and both
                // inclusive fields are cleared so values from an earlier tax-inclusive calculation
                // do not remain; the tax call gets no amount.
                itemLineModel.UnitAmountForeign = itemLineModel.ApiUnitPriceForeign;
                itemLineModel.UnitAmount.Value = Math.Round((itemLineModel.ApiUnitPriceForeign ?? 0) / (itemLineModel.CurrencyExchangeRate ?? 0), 6,
                    MidpointRounding.AwayFromZero);
                itemLineModel.UnitAmountInclusive = default;
                itemLineModel.UnitAmountInclusiveForeign = null;
                service.SetTaxLocally(itemLineModel.Parent, itemLineModel.LineIndex, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Runs AdjustApiAmount first, so a ValidationException for inconsistent amounts is thrown
        /// before any model field or tax is set.
        /// </summary>
        public static void CalculateAmount<T, TItemLine, TApiLine>(ICalculateItemLineModel<T, TItemLine, TApiLine> itemLineModel, bool isTaxInclusive,
            TaxCodeLookup taxCodeLookup, Huxley.API.Services.Accounting.ITaxLocalOnlyService<T> service,
            Huxley.API.Services.Accounting.ITaxServiceLocal taxService)
        {
            AdjustApiAmount(itemLineModel);
            var taxCode = itemLineModel.ApiTaxCode == null ? null :
                taxCodeLookup.GetTaxCode<InvoiceItemLine>(itemLineModel.ApiTaxCode.UID, line => line.TaxCode.UID);

            itemLineModel.UnitCount = itemLineModel.ApiQuantity;
            itemLineModel.PercentDiscount = itemLineModel.ApiDiscountPercent ?? 0;

            itemLineModel.TotalAmount.Value = itemLineModel.ApiTotal;
            if (isTaxInclusive)
            {
                // The API unit price is taken as tax-inclusive; the tax service receives the line
                // total, and GetExclusiveUnitAmount derives the exclusive unit amount from that
                // same total.
                itemLineModel.UnitAmountInclusive = itemLineModel.ApiUnitPrice;

                service.SetTaxLocally(itemLineModel.Parent, itemLineModel.LineIndex, taxCode,
                    itemLineModel.TotalAmount.Value, taxCodeLookup.TaxCodes);

                itemLineModel.UnitAmount.Value = GetExclusiveUnitAmount(taxCode, taxService, itemLineModel.UnitCount,
                    itemLineModel.PercentDiscount, itemLineModel.TotalAmount.Value,
                    itemLineModel.UnitAmountInclusive ?? 0);
            }
            else
            {
                // The exclusive price is used as supplied, and the inclusive price is reset to its
                // default.
                itemLineModel.UnitAmount.Value = itemLineModel.ApiUnitPrice;
                itemLineModel.UnitAmountInclusive = default;

                service.SetTaxLocally(itemLineModel.Parent, itemLineModel.LineIndex, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Returns a per-unit amount to six decimals, choosing the branch by unit count and
        /// discount; the tax service is used only in the full-discount branch.
        /// </summary>
        public static decimal GetExclusiveUnitAmount(
            Huxley.API.Entities.ITaxCode taxCode, Huxley.API.Services.Accounting.ITaxServiceLocal taxService, decimal unitCount, decimal discount, decimal totalAmount, decimal unitAmountInclusive)
        {
            // Takes priority over discount == 100. Otherwise this function will try to calculate taxable amount
            // of a rounded discount which might not be same as the system-generated discount of 100%
            if (unitCount != 0 && discount != 100)
            {
                // Undoes the discount and divides by the count: total 27, discount 10 and count 3
                // give 27 / 0.9 / 3 = 10.000000.
                return Math.Round(totalAmount / (1 - (discount / 100)) / unitCount, 6, MidpointRounding.AwayFromZero);
            }

            if (discount == 100)
            {
                // When unit count is 0 or Discount == 100 then UnitAmountInclusive will be equal to the tax
                var taxAmount = taxService.CreateTaxTransaction(taxCode, DateUtility.TodayForClient(), unitAmountInclusive, isOriginalTaxInclusive: false)
                    .EffectiveTaxAmount;
                // This rounding uses the default midpoint rule of Math.Round, which is to-even,
                // unlike the away-from-zero rounding used elsewhere in this class.
                return Math.Round(unitAmountInclusive - taxAmount.Value, 6);
            }
            // Zero units with any discount other than 100 give a zero unit amount.
            return 0;
        }
    }
}
