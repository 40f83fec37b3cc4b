using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateService;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers.CalculateServiceModel;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.AccountRight.API.Core.Base;


namespace VALNEVIK.AccountRight.API.Adapter.Version2.Helpers
{
    /// <summary>
    /// ServiceLineHelper
    /// </summary>
    public static class ServiceLineHelper
    {
        /// <summary>
        /// Calculate other line amounts if some amounts are absent(Quantity, Unit Price,Discount Percent, Total). If all the available amounts are inconsistent, throw ValidationException.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TServiceLine"></typeparam>
        /// <typeparam name="TApiLine"></typeparam>
        /// <param name="serviceLine"></param>
        internal static void AdjustApiAmount<T, TServiceLine, TApiLine>(
            ICalculateServiceLineModel<T, TServiceLine, TApiLine> serviceLine)
        {
            // Calculation is required if: Quantity is provided or UnitPrice is provided to Calculate Total (if other pieces of information are not provided)
            if (serviceLine.ApiQuantity == null && serviceLine.ApiUnitPrice == null)
            {
                // With neither quantity nor unit price there is nothing to derive from. The line
                // is left untouched and no consistency check runs.
                return;
            }
            
            //For invalid line,line amounts won't calculate when ApiTotal=0 and other amounts are also 0
            if (serviceLine.ApiTotal == 0 && serviceLine.ApiQuantity == 0 && serviceLine.ApiUnitPrice == 0 && serviceLine.ApiDiscountPercent == 0)
            {
                // An all-zero line also skips the consistency check. A null quantity, price or
                // discount does not equal 0, so a line with any of them null goes on.
                return;
            }
            else
            {
                // Only a zero total is derived, and missing inputs count as 0. Quantity 3, price
                // 10 and discount 10 give 3 × 10 × 0.9 = 27.00. A missing quantity or price gives
                // 0.00.
                if (serviceLine.ApiTotal == 0)
                {
                    serviceLine.ApiTotal =
                        decimal.Round(
                            serviceLine.ApiQuantity.GetValueOrDefault() * serviceLine.ApiUnitPrice.GetValueOrDefault() *
                            (1 - serviceLine.ApiDiscountPercent.GetValueOrDefault()/100),
                            2, MidpointRounding.AwayFromZero);
                }
            }

            // A 100% discount makes the (1 - discount/100) divisor below zero, so unit price and
            // quantity cannot be solved for. This return also skips the consistency check.
            if (serviceLine.ApiDiscountPercent == 100)
            {
                // No further adjustment possible
                return;
            }
            // Needs a non-zero quantity, which rules out the quantity branch below, so at most one
            // of the two is derived. Example: total 27, quantity 3 and discount 10 give 27 / (3 ×
            // 0.9) = 10.000000.
            if ((serviceLine.ApiUnitPrice == 0 || serviceLine.ApiUnitPrice == null) &&
                serviceLine.ApiQuantity != 0 && serviceLine.ApiQuantity != null)
            {
                serviceLine.ApiUnitPrice = decimal.Round(serviceLine.ApiTotal/
                        (serviceLine.ApiQuantity.GetValueOrDefault() *(1 - serviceLine.ApiDiscountPercent.GetValueOrDefault() / 100))
                    , 6, MidpointRounding.AwayFromZero); // Specification Update: Update Round to 6 digit 
            }
            // Example: total 27, price 10 and discount 10 give 27 / (10 × 0.9) = 3.000000. A null
            // discount counts as 0.
            if ((serviceLine.ApiQuantity == 0 || serviceLine.ApiQuantity == null) &&
                serviceLine.ApiUnitPrice != 0 && serviceLine.ApiUnitPrice != null)
            {
                serviceLine.ApiQuantity = decimal.Round(serviceLine.ApiTotal/
                        (serviceLine.ApiUnitPrice.GetValueOrDefault() *
                         (1 - serviceLine.ApiDiscountPercent.GetValueOrDefault()/100))
                    , 6, MidpointRounding.AwayFromZero); // Specification Update: Update Round to 6 digit 
            }
            // If the total was derived above with a null discount, this yields 0.00. Example:
            // total 27, quantity 3 and price 10 give (1 - 27/30) × 100 = 10.00.
            if (serviceLine.ApiDiscountPercent == null && serviceLine.ApiQuantity!=null && serviceLine.ApiQuantity!=0 &&
                serviceLine.ApiUnitPrice!=null && serviceLine.ApiUnitPrice!=0 )
            {
                serviceLine.ApiDiscountPercent =
                        decimal.Round(
                            (1m -
                             serviceLine.ApiTotal/
                             (serviceLine.ApiQuantity.GetValueOrDefault()*serviceLine.ApiUnitPrice.GetValueOrDefault()))*
                            100, 2,
                            MidpointRounding.AwayFromZero); //Specification Update: Use round away away
            }
            // Compared at 2 decimals so the 6-decimal rounding of a derived price or quantity is
            // absorbed. For example, total 10 over quantity 3 gives price 3.333333, and 3 ×
            // 3.333333 = 9.999999 rounds back to 10.00.
            if (decimal.Round(serviceLine.ApiTotal, 2, MidpointRounding.AwayFromZero) !=
                    decimal.Round(serviceLine.ApiQuantity.GetValueOrDefault()*serviceLine.ApiUnitPrice.GetValueOrDefault() * (1 - 
                        serviceLine.ApiDiscountPercent.GetValueOrDefault()/100),2,MidpointRounding.AwayFromZero))
            {
                // The detail names the line by its index, e.g. Lines[2].
                throw new ValidationException(new[]
                {
                    ValidationErrorCodes.TotalAmountInvalid.AsError()
                        .AndDetails(String.Format("Lines[{0}]", serviceLine.LineIndex))
                        .AsResult()
                });
            }        
        }

        /// <summary>
        /// Calculate other line amounts if some amounts are absent(Quantity, Unit Price,Discount Percent, Total). If all the available amounts are inconsistent, throw ValidationException.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TServiceLine"></typeparam>
        /// <typeparam name="TApiLine"></typeparam>
        /// <param name="serviceLine"></param>
        internal static void CalculateApiLineTotalAmountForForeignTxn<T, TServiceLine, TApiLine>(
            ICalculateFXServiceLineModel<T, TServiceLine, TApiLine> serviceLine)
        {
            // Calculation is required if: Quantity is provided or UnitPrice is provided to Calculate Total (if other pieces of information are not provided)
            if (serviceLine.ApiQuantity == null && serviceLine.ApiUnitPriceForeign == null)
                return;

            //For invalid line,line amounts won't calculate when ApiTotal=0 and other amounts are also 0
            if (serviceLine.ApiTotalForeign == 0 && serviceLine.ApiQuantity == 0 && serviceLine.ApiUnitPriceForeign == 0 && serviceLine.ApiDiscountPercent == 0)
            {
                return;
            }
            else
            {
                // A null foreign total equals neither 0 nor anything else here, so it is not
                // derived. Later steps read it as 0.
                if (serviceLine.ApiTotalForeign == 0)
                {                    
                    serviceLine.ApiTotalForeign = decimal.Round(serviceLine.ApiQuantity.GetValueOrDefault()*
                                                                serviceLine.ApiUnitPriceForeign.GetValueOrDefault()*
                                                                (1 -
                                                                 serviceLine.ApiDiscountPercent.GetValueOrDefault()/100), 2,
                                                        MidpointRounding.AwayFromZero);
                }
            }

            // No further adjustment possible
            if (serviceLine.ApiDiscountPercent == 100)
                return;
            // Same derivation as the local unit price, using the foreign total.
            if ((serviceLine.ApiUnitPriceForeign == 0 || serviceLine.ApiUnitPriceForeign == null) &&
                serviceLine.ApiQuantity != 0 && serviceLine.ApiQuantity != null)
                serviceLine.ApiUnitPriceForeign = decimal.Round(serviceLine.ApiTotalForeign.GetValueOrDefault()/
                                                                (serviceLine.ApiQuantity.GetValueOrDefault()*
                                                                 (1 -
                                                                  serviceLine.ApiDiscountPercent.GetValueOrDefault()/
                                                                  100))
                                                                , 6, MidpointRounding.AwayFromZero); // Specification Update: Update Round to 6 digit 
            // Same derivation as the local quantity, using the foreign price.
            if ((serviceLine.ApiQuantity == 0 || serviceLine.ApiQuantity == null) &&
                serviceLine.ApiUnitPriceForeign != 0 && serviceLine.ApiUnitPriceForeign != null)
                serviceLine.ApiQuantity = decimal.Round(serviceLine.ApiTotalForeign.GetValueOrDefault()/
                                                        (serviceLine.ApiUnitPriceForeign.GetValueOrDefault()*
                                                         (1 -
                                                          serviceLine.ApiDiscountPercent.GetValueOrDefault()/100))
                                                        , 6, MidpointRounding.AwayFromZero); // Specification Update: Update Round to 6 digit 
            // Same derivation as the local discount, using the foreign total and price.
            if (serviceLine.ApiDiscountPercent == null && serviceLine.ApiQuantity!=null && serviceLine.ApiQuantity!=0 && serviceLine.ApiUnitPriceForeign!=null && serviceLine.ApiUnitPriceForeign!=0)
                serviceLine.ApiDiscountPercent =
                    decimal.Round(
                        (1m -
                         serviceLine.ApiTotalForeign.GetValueOrDefault()/
                         (serviceLine.ApiQuantity.GetValueOrDefault()*serviceLine.ApiUnitPriceForeign.GetValueOrDefault()))*
                        100
                        , 2, MidpointRounding.AwayFromZero); // Specification Update: Use round away away 

            // Same 2-decimal consistency check as for local amounts, on foreign values.
            if (decimal.Round(serviceLine.ApiTotalForeign.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero) != 
                decimal.Round(serviceLine.ApiQuantity.GetValueOrDefault()*serviceLine.ApiUnitPriceForeign.GetValueOrDefault()*
                (1-
                                                    serviceLine.ApiDiscountPercent.GetValueOrDefault()/100),2,MidpointRounding.AwayFromZero))
            {
                throw new ValidationException(new[]
                {
                    ValidationErrorCodes.TotalAmountInvalid.AsError()
                        .AndDetails(String.Format("Lines[{0}]", serviceLine.LineIndex))
                        .AsResult()
                });
            }
            // Runs only after the foreign amounts pass the check. Example: foreign total 110 at
            // rate 1.1 gives 100.00. A null or zero rate reads as 0, and decimal division by zero
            // throws DivideByZeroException.
            serviceLine.ApiTotal = Math.Round(serviceLine.ApiTotalForeign.GetValueOrDefault()/serviceLine.CurrencyExchangeRate.GetValueOrDefault(), 2,
                MidpointRounding.AwayFromZero); // Functional amount = foreign amount / exchange rate
        }

        /// <summary>
        /// Calculate services line amounts
        /// </summary>
        /// <param name="service"></param>
        /// <param name="serviceLineModel"></param>
        /// <param name="isTaxInclusive"></param>
        /// <param name="taxCodeLookup"></param>
        public static void CalculateFXAmount<T, TServiceLine, TApiLine>(ICalculateFXServiceLineModel<T, TServiceLine, TApiLine> serviceLineModel, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, ITaxLocalOnlyService<T> service, ITaxServiceLocal taxService)
        {
            // 1. Calculate other mandatory amounts
            CalculateApiLineTotalAmountForForeignTxn(serviceLineModel);

            // 2. Set tax
            var taxCode = serviceLineModel.ApiTaxCode != null ? taxCodeLookup.GetTaxCode<InvoiceItemLine>(serviceLineModel.ApiTaxCode.UID, line => line.TaxCode.UID) : null;
            // The API values, possibly derived in step 1, become the stored line values. A null
            // quantity or discount stays null.
            serviceLineModel.UnitCount = serviceLineModel.ApiQuantity;
            serviceLineModel.PercentDiscount = serviceLineModel.ApiDiscountPercent;
            serviceLineModel.TotalAmountForeign = serviceLineModel.ApiTotalForeign.GetValueOrDefault();

            // 3. Calculate and assign amounts as per the tax rule
            var exchangeRate = (serviceLineModel.CurrencyExchangeRate.GetValueOrDefault());
            // Uses the same formula as ApiTotal in step 1, so both functional totals agree.
            serviceLineModel.TotalAmount.Value = Math.Round(serviceLineModel.TotalAmountForeign.GetValueOrDefault() / exchangeRate, 2,
                MidpointRounding.AwayFromZero);// Functional amount = foreign amount / exchange rate
            if (isTaxInclusive)
            {
                serviceLineModel.UnitAmountInclusiveForeign = serviceLineModel.ApiUnitPriceForeign;
                // The local inclusive price is the foreign one converted at 6 decimals. For
                // example, 11 at rate 1.1 gives 10.000000.
                serviceLineModel.UnitAmountInclusive = Math.Round(serviceLineModel.UnitAmountInclusiveForeign.GetValueOrDefault() / exchangeRate, 6,
                    MidpointRounding.AwayFromZero);
                // Tax is set from the foreign inclusive total before the exclusive unit price is
                // worked out.
                service.SetTaxLocally(serviceLineModel.Parent, serviceLineModel.LineIndex, taxCode,
                    serviceLineModel.TotalAmountForeign.Value, taxCodeLookup.TaxCodes);

                // The exclusive foreign unit price comes from the foreign total, quantity and
                // discount. Zero quantity and 100% discount fall back to the inclusive price.
                serviceLineModel.UnitAmountForeign = GetExclusiveUnitAmount(taxCode, taxService,
                                   serviceLineModel.UnitCount.GetValueOrDefault(),
                                   serviceLineModel.PercentDiscount.GetValueOrDefault(),
                                   serviceLineModel.TotalAmountForeign.Value,
                                   serviceLineModel.UnitAmountInclusiveForeign);

                // Converted at 6 decimals, like the inclusive local price.
                serviceLineModel.UnitAmount = Math.Round(serviceLineModel.UnitAmountForeign.GetValueOrDefault() / exchangeRate, 6,
                    MidpointRounding.AwayFromZero);
            }
            else
            {
                serviceLineModel.UnitAmountForeign = serviceLineModel.ApiUnitPriceForeign;
                serviceLineModel.UnitAmount = Math.Round(serviceLineModel.ApiUnitPriceForeign.GetValueOrDefault() / exchangeRate, 6,
                    MidpointRounding.AwayFromZero);
                // The inclusive prices are cleared so a tax-exclusive line keeps no inclusive
                // value.
                serviceLineModel.UnitAmountInclusive = null;
                serviceLineModel.UnitAmountInclusiveForeign = null;
                // This overload is given no total amount, unlike the inclusive branch.
                service.SetTaxLocally(serviceLineModel.Parent, serviceLineModel.LineIndex, taxCode, taxCodeLookup.TaxCodes);
            }
        }
        /// <summary>
        /// Calculate services line amounts
        /// </summary>
        /// <param name="service"></param>
        /// <param name="serviceLineModel"></param>
        /// <param name="isTaxInclusive"></param>
        /// <param name="taxCodeLookup"></param>
        public static void CalculateAmount<T, TServiceLine, TApiLine>(ICalculateServiceLineModel<T, TServiceLine, TApiLine> serviceLineModel, bool isTaxInclusive, TaxCodeLookup taxCodeLookup, ITaxLocalOnlyService<T> service, ITaxServiceLocal taxService)
        {
            // 1. Calculate other mandatory amounts
            AdjustApiAmount(serviceLineModel);

            // 2. Set tax
            var taxCode = serviceLineModel.ApiTaxCode != null ? taxCodeLookup.GetTaxCode<InvoiceItemLine>(serviceLineModel.ApiTaxCode.UID, line => line.TaxCode.UID) : null;
            serviceLineModel.UnitCount = serviceLineModel.ApiQuantity;
            serviceLineModel.PercentDiscount = serviceLineModel.ApiDiscountPercent;
            // Local lines take the API total as is, with no exchange rate.
            serviceLineModel.TotalAmount.Value = serviceLineModel.ApiTotal;

            // 3. Calculate and assign amounts as per the tax rule
            if (isTaxInclusive)
            {
                serviceLineModel.UnitAmountInclusive = serviceLineModel.ApiUnitPrice;
                service.SetTaxLocally(serviceLineModel.Parent, serviceLineModel.LineIndex, taxCode,
                    serviceLineModel.TotalAmount.Value, taxCodeLookup.TaxCodes);
                // For example, total 27, quantity 3 and discount 10 give 27 / 0.9 / 3 = 10.000000.
                // Zero quantity and 100% discount fall back to the inclusive price.
                serviceLineModel.UnitAmount = GetExclusiveUnitAmount(taxCode, taxService,
                                                    serviceLineModel.UnitCount.GetValueOrDefault(),
                                                    serviceLineModel.PercentDiscount.GetValueOrDefault(),
                                                    serviceLineModel.TotalAmount.Value,
                                                    serviceLineModel.UnitAmountInclusive);
            }
            else
            {
                serviceLineModel.UnitAmount = serviceLineModel.ApiUnitPrice;
                // Cleared so a tax-exclusive line keeps no inclusive price.
                serviceLineModel.UnitAmountInclusive = null;
                service.SetTaxLocally(serviceLineModel.Parent, serviceLineModel.LineIndex, taxCode, taxCodeLookup.TaxCodes);
            }
        }

        /// <summary>
        /// Get exclusive unit amounr using total amount and unit count
        /// If there is enough information such as unit count, or inclusive unit amount for tax inclusive item, we can calculate precisely. Otherwise using estimate.
        /// </summary>
        /// <param name="unitCount"></param>
        /// <param name="totalAmount"></param>
        /// <returns></returns>
        public static decimal? GetExclusiveUnitAmount(ITaxCode taxCode, ITaxServiceLocal taxService, decimal unitCount, decimal discount, decimal totalAmount, decimal? unitAmountInclusive)
        {
            // 1. support quantity > 0, 
            if (unitCount != decimal.Zero && discount != 100)
                return decimal.Round(totalAmount/(1 - discount/100)/unitCount, 6,
                    MidpointRounding.AwayFromZero);
            // 2. support quantity = 0 and quantity = discount percent = 100 scenario with unit price inclusive and tax amount

            if (discount == 100)
            {
                // A 100% discount leaves no total to divide, so the price is the inclusive unit
                // price less the tax on it, dated today for the client. A null inclusive price
                // counts as 0. With quantity 0 and any other discount, the inclusive price is
                // returned unchanged.
                var transaction = taxService.CreateTaxTransaction(taxCode, DateUtility.TodayForClient(), unitAmountInclusive.GetValueOrDefault(), false, true, null);
                var taxAmount = transaction.EffectiveTaxAmount.Value;
                // decimal.Round without a mode rounds midpoints to even, unlike the away-from-zero
                // rounding used elsewhere in this class.
                return decimal.Round(unitAmountInclusive.GetValueOrDefault() - taxAmount,6);
            }

            // 3. for others just return unitPrice, if there is tax, the display unit price of backknd app is wrong. but It make no effect to tax transaction.
            return unitAmountInclusive;
        }
    }
}
