/*
 * Converts payroll enums between the Huxley entity types and the API contract types in both
 * directions, and works out hourly wage amounts. Methods that go from entity to contract send
 * unlisted values to a fallback member or null. Methods that go from contract to entity turn the
 * contract's Default or Unknown members into concrete entity values. Some of the
 * contract-to-entity methods throw ArgumentOutOfRangeException for values the switch does not
 * list. Because of these fallbacks, a value sent out and mapped back may not return unchanged: an
 * unlisted PaySlipDeliveryOptions value becomes Default and then None.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using Gender = VALNEVIK.Huxley.API.Entities.Gender;
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    
    internal static class EmployeePayrollDetailsExtensions
    {
        #region Enum Translations

        
        /// <summary>
        /// Unknown and any unlisted value give null, so the contract field is left empty.
        /// </summary>
        public static Contracts.Gender? GetGenderMappedType(this Gender type) {

            switch (type) {
            case Gender.Unknown:
                return null;

            case Gender.Male:
                return Contracts.Gender.Male;

            case Gender.Female:
                return Contracts.Gender.Female;
            case Gender.Intermediate:
                return Contracts.Gender.Intermediate;
            default:
                return null;
            }
        }

        
        /// <summary>
        /// Null and any unlisted value give Unknown, so Unknown survives a round trip through null.
        /// </summary>
        public static Gender GetGenderMappedType(this Contracts.Gender? type) {
            if (!type.HasValue)
            {
                return Gender.Unknown;
            }
            switch (type.Value)
            {
                case Contracts.Gender.Female:
                    return Gender.Female;
                case Contracts.Gender.Male:
                    return Gender.Male;
                case Contracts.Gender.Intermediate:
                    return Gender.Intermediate;
                default:
                    return Gender.Unknown;

            }
        }

        
        /// <summary>
        /// Only Unknown, Full_Time and Part_Time are named. Every other value, Casual included,
        /// falls to Casual.
        /// </summary>
        public static EmploymentBasis GetEmploymentBasisMappedType(this EmploymentType type)
        {
            switch (type)
            {
                case EmploymentType.Unknown:
                    return EmploymentBasis.Unknown;
                case EmploymentType.Full_Time:
                    return EmploymentBasis.Full_Time;
                case EmploymentType.Part_Time:
                    return EmploymentBasis.Part_Time;

                default:
                    return EmploymentBasis.Casual;
            }
        }

        
        /// <summary>
        /// Unlike the opposite direction, unlisted values fall to Unknown here rather than Casual.
        /// </summary>
        public static EmploymentType GetEmploymentBasisMappedTypeOrDefault(this EmploymentBasis type)
        {
            switch (type)
            {
                case EmploymentBasis.Unknown:
                    return EmploymentType.Unknown;
                case EmploymentBasis.Full_Time:
                    return EmploymentType.Full_Time;
                case EmploymentBasis.Part_Time:
                    return EmploymentType.Part_Time;
                case EmploymentBasis.Casual:
                    return EmploymentType.Casual;
                default:
                    return EmploymentType.Unknown;
            }
        }

        
        /// <summary>
        /// Only Regular and Voluntary_Agreement are named. Every other value, Seasonal included,
        /// becomes Seasonal.
        /// </summary>
        public static Contracts.EmploymentCategory GetEmploymentCategoryMappedType(this VALNEVIK.Huxley.API.Entities.EmploymentCategory type)
        {
            switch (type)
            {
                case VALNEVIK.Huxley.API.Entities.EmploymentCategory.Regular:
                    return Contracts.EmploymentCategory.Regular;
                case VALNEVIK.Huxley.API.Entities.EmploymentCategory.Voluntary_Agreement:
                    return Contracts.EmploymentCategory.Voluntary_Agreement;

                default:
                    return Contracts.EmploymentCategory.Seasonal;
            }
        }

        
        /// <summary>
        /// Unlisted contract values fall back to Regular, the first named category.
        /// </summary>
        public static VALNEVIK.Huxley.API.Entities.EmploymentCategory GetEmploymentCategoryMappedTypeOrDefault(this Contracts.EmploymentCategory type)
        {
            switch (type)
            {
                case Contracts.EmploymentCategory.Regular:
                    return VALNEVIK.Huxley.API.Entities.EmploymentCategory.Regular;
                case Contracts.EmploymentCategory.Voluntary_Agreement:
                    return VALNEVIK.Huxley.API.Entities.EmploymentCategory.Voluntary_Agreement;
                case Contracts.EmploymentCategory.Seasonal:
                    return VALNEVIK.Huxley.API.Entities.EmploymentCategory.Seasonal;
                default:
                    return VALNEVIK.Huxley.API.Entities.EmploymentCategory.Regular;
            }
        }

        
        /// <summary>
        /// Every status not named here, the entity's None included, becomes None in the contract.
        /// </summary>
        public static Contracts.EmploymentStatus GetEmploymentStatusMappedType(this VALNEVIK.Huxley.API.Entities.EmploymentStatus type)
        {
            switch (type)
            {
                case VALNEVIK.Huxley.API.Entities.EmploymentStatus.Superannuation_Guarantee_Charge_Percentage:
                    return Contracts.EmploymentStatus.Superannuation_Guarantee_Charge_Percentage;
                case VALNEVIK.Huxley.API.Entities.EmploymentStatus.Working_Holiday_Maker:
                    return Contracts.EmploymentStatus.Working_Holiday_Maker;
                case VALNEVIK.Huxley.API.Entities.EmploymentStatus.Withholding_Variation:
                    return Contracts.EmploymentStatus.Withholding_Variation;
                case VALNEVIK.Huxley.API.Entities.EmploymentStatus.Foreign_Resident:
                    return Contracts.EmploymentStatus.Foreign_Resident;

                default:
                    return Contracts.EmploymentStatus.None;
            }
        }

        
        /// <summary>
        /// The explicit None case and the default give the same result, so unlisted contract values
        /// also become None.
        /// </summary>
        public static VALNEVIK.Huxley.API.Entities.EmploymentStatus GetEmploymentStatusMappedTypeOrDefault(this Contracts.EmploymentStatus type)
        {
            switch (type)
            {
                case Contracts.EmploymentStatus.Superannuation_Guarantee_Charge_Percentage:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.Superannuation_Guarantee_Charge_Percentage;
                case Contracts.EmploymentStatus.Working_Holiday_Maker:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.Working_Holiday_Maker;
                case Contracts.EmploymentStatus.Withholding_Variation:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.Withholding_Variation;
                case Contracts.EmploymentStatus.Foreign_Resident:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.Foreign_Resident;
                case Contracts.EmploymentStatus.None:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.None;
                default:
                    return VALNEVIK.Huxley.API.Entities.EmploymentStatus.None;
            }
        }

        
        /// <summary>
        /// Values other than the four named ones become the contract's Default, not None.
        /// </summary>
        public static Contracts.PaySlipDelivery GetPaySlipDeliveryMappedType(this PaySlipDeliveryOptions type)
        {
            switch (type)
            {
                case PaySlipDeliveryOptions.None:
                    return Contracts.PaySlipDelivery.None;
                case PaySlipDeliveryOptions.Printed_Paper:
                    return Contracts.PaySlipDelivery.Printed_Paper;
                case PaySlipDeliveryOptions.Email:
                    return Contracts.PaySlipDelivery.Email;
                case PaySlipDeliveryOptions.Portal:
                    return Contracts.PaySlipDelivery.Portal;
                default:
                    return Contracts.PaySlipDelivery.Default;
            }
        }

        
        /// <summary>
        /// Default maps to None, so Default and None both become None. Any value not listed throws
        /// ArgumentOutOfRangeException without a parameter name.
        /// </summary>
        public static PaySlipDeliveryOptions GetMappedTypeOrDefault(this Contracts.PaySlipDelivery type)
        {
            switch (type)
            {
                case Contracts.PaySlipDelivery.None:
                    return PaySlipDeliveryOptions.None;
                case Contracts.PaySlipDelivery.Printed_Paper:
                    return PaySlipDeliveryOptions.Printed_Paper;
                case Contracts.PaySlipDelivery.Email:
                    return PaySlipDeliveryOptions.Email;
                case Contracts.PaySlipDelivery.Portal:
                    return PaySlipDeliveryOptions.Portal;
                case Contracts.PaySlipDelivery.Default:
                    return PaySlipDeliveryOptions.None;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        
        /// <summary>
        /// Only Salary and Wage are named. Any other entity value becomes Unknown.
        /// </summary>
        public static Contracts.EmploymentPayBasis GetEmploymentPayBasisMappedType(this EmployeePayBasis type) {
            switch (type) {
                case EmployeePayBasis.Salary:
                    return Contracts.EmploymentPayBasis.Salary;
                case EmployeePayBasis.Wage:
                    return Contracts.EmploymentPayBasis.Wage;
                default:
                    return Contracts.EmploymentPayBasis.Unknown;
            }
        }

        
        /// <summary>
        /// Unknown becomes Salary, so an entity value that went out as Unknown comes back as
        /// Salary. Undefined contract values throw.
        /// </summary>
        public static EmployeePayBasis GetMappedTypeOrDefault(this Contracts.EmploymentPayBasis type) {
            switch (type) {
                case Contracts.EmploymentPayBasis.Salary:
                    return EmployeePayBasis.Salary;
                case Contracts.EmploymentPayBasis.Wage:
                    return EmployeePayBasis.Wage;
                case Contracts.EmploymentPayBasis.Unknown:
                    return EmployeePayBasis.Salary;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        
        /// <summary>
        /// Unlisted frequencies become the contract's Default.
        /// </summary>
        public static Contracts.PayFrequency GetPayFrequencyMappedType(this FrequencyOfPay type)
        {
            switch (type)
            {
                case FrequencyOfPay.Weekly:
                    return Contracts.PayFrequency.Weekly;
                case FrequencyOfPay.Quarterly:
                    return Contracts.PayFrequency.Quarterly;
                case FrequencyOfPay.Monthly:
                    return Contracts.PayFrequency.Monthly;
                case FrequencyOfPay.Fortnightly:
                    return Contracts.PayFrequency.Fortnightly;
                case FrequencyOfPay.Daily:
                    return Contracts.PayFrequency.Daily;
                default:
                    return Contracts.PayFrequency.Default;
            }
        }

        
        /// <summary>
        /// Default becomes Weekly. Values not listed throw ArgumentOutOfRangeException.
        /// </summary>
        public static FrequencyOfPay GetMappedTypeOrDefault(this Contracts.PayFrequency type)
        {
            switch (type)
            {
                case Contracts.PayFrequency.Weekly:
                    return FrequencyOfPay.Weekly;
                case Contracts.PayFrequency.Quarterly:
                    return FrequencyOfPay.Quarterly;
                case Contracts.PayFrequency.Monthly:
                    return FrequencyOfPay.Monthly;
                case Contracts.PayFrequency.Fortnightly:
                    return FrequencyOfPay.Fortnightly;
                case Contracts.PayFrequency.Daily:
                    return FrequencyOfPay.Daily;
                case Contracts.PayFrequency.Default:
                    return FrequencyOfPay.Weekly;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        
        /// <summary>
        /// Both a missing value and an unlisted one give null, so a caller cannot tell them apart
        /// from the result.
        /// </summary>
        public static Contracts.IncomeStream? GetIncomeStreamMappedType(this IncomeStreamOptions? type)
        {
            if (!type.HasValue)
            {
                return null;
            }
            switch (type.Value)
            {
                case IncomeStreamOptions.Salary_and_Wages:
                    return Contracts.IncomeStream.Salary_and_Wages;
                case IncomeStreamOptions.Alienated_Personal_Services_Income:
                    return Contracts.IncomeStream.Alienated_Personal_Services_Income;
                case IncomeStreamOptions.Closely_Held_Payees_Business:
                    return Contracts.IncomeStream.Closely_Held_Payees_Business;
                case IncomeStreamOptions.Normal_Business:
                    return Contracts.IncomeStream.Normal_Business;
                case IncomeStreamOptions.Australian_Business_Number:
                    return Contracts.IncomeStream.Australian_Business_Number;
                default:
                    return null;
            }

        }

        
        /// <summary>
        /// Null passes through as null. Unlike the entity-to-contract method, an unlisted non-null
        /// value throws ArgumentOutOfRangeException that names the parameter and carries the value.
        /// </summary>
        public static IncomeStreamOptions? GetIncomeStreamMappedType(this Contracts.IncomeStream? type)
        {
            if (!type.HasValue)
            {
                return null;
            }
            switch (type.Value)
            {
                case Contracts.IncomeStream.Salary_and_Wages:
                    return IncomeStreamOptions.Salary_and_Wages;
                case Contracts.IncomeStream.Alienated_Personal_Services_Income:
                    return IncomeStreamOptions.Alienated_Personal_Services_Income;
                case Contracts.IncomeStream.Closely_Held_Payees_Business:
                    return IncomeStreamOptions.Closely_Held_Payees_Business;
                case Contracts.IncomeStream.Normal_Business:
                    return IncomeStreamOptions.Normal_Business;
                case Contracts.IncomeStream.Australian_Business_Number:
                    return IncomeStreamOptions.Australian_Business_Number;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        #endregion Enum Translations

        #region Calculations

        
        /// <summary>
        /// Only categories with the Hourly wage type produce an amount; every other wage type gives
        /// zero whatever the hours or rate. A missing fixed rate or multiplier counts as zero.
        /// </summary>
        public static decimal CalculateHourlyWageAmount(this IPayrollCategoryLookup category, decimal hours, decimal regularRate)
        {
            if (category.WageType == CostingWageType.Hourly)
            {
                if (category.PayRate == VALNEVIK.Huxley.API.Enums.Payroll.HourlyWagesPayRate.FixedRates)
                {
                    // With fixed rates, regularRate is ignored. Rounding is to 2 places with
                    // midpoints away from zero: a fixed rate of 10.05 for 0.5 hours is 5.025,
                    // which rounds to 5.03, where banker's rounding would give 5.02.
                    return Math.Round(category.FixedHourlyPayRate.GetValueOrDefault() * hours, 2, MidpointRounding.AwayFromZero);
                }
                // Scales the employee's regular rate by the category multiplier. A multiplier of
                // 1.5 at a rate of 20.25 for 7.5 hours gives 227.8125, which rounds to 227.81.
                return Math.Round(category.RegularRateMultiplier.GetValueOrDefault() * regularRate * hours, 2, MidpointRounding.AwayFromZero);
            }
            return decimal.Zero;
        }

        #endregion Calculations
    }
}
