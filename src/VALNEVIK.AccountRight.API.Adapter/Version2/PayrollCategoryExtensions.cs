/*
 * Translates payroll values between the internal Huxley entity and enum types and the version 2
 * API contract types. Most methods are stateless extension methods built on one switch, mapping
 * each known member to its counterpart and falling back to an Undefined or None value rather than
 * throwing. The exception is GetExemptPayrollCategoryType, which throws for unmapped input. Two
 * ApiAdapter extensions run a query built from a caller's predicate and project each row into a
 * pair of the owning payroll category id and a contract PayrollCategoryLink, reusing
 * GetPayrollCategoryType for the link's type. The static string arrays of final pay category names
 * are public, non-readonly fields, so any code holding the class can replace or edit them.
 */
using Contracts = VALNEVIK.AccountRight.API.Version2.Contracts;
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.Enums.Payroll;

    using SD.LLBLGen.Pro.ORMSupportClasses;

    using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
    using STPCategory = VALNEVIK.Huxley.API.Enums.STPCategory;
    using PayrollCategoryLink = Contracts.PayrollCategoryLink;

    internal static partial class PayrollCategoryExtensions
    {
        /// <summary>
        /// The final pay categories
        /// </summary>
        public static string[] AllFinalPayCategories = { "FP: Unused AL - ULT", "FP: AL Loading - ULT", "FP: Unused AL - A (R)", "FP: AL Loading Lump Sum A (R)", "FP: Unused LSL - Lump Sum B", "FP: Unused LSL - Lump Sum A (R)", "FP: Unused LSL - Lump Sum A (T)", "FP: Unused LSL - ULT" };

        /// <summary>
        /// The voluntary annual leave final pay categories
        /// </summary>
        public static string[] VoluntaryAnnualLeaveFinalPayCategories = { "FP: Unused AL - ULT", "FP: AL Loading - ULT" };

        /// <summary>
        /// The voluntary unused lsl final pay categories
        /// </summary>
        public static string[] VoluntaryUnusedLSLFinalPayCategories = { "FP: Unused LSL - ULT" };

        /// <summary>
        /// Gets the Payroll Category Type.
        /// </summary>
        /// <param name="type">The payroll category type.</param>
        /// <returns>The API payroll category type.</returns>
        public static Contracts.PayrollCategoryType GetPayrollCategoryType(this VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType type)
        {
            // Each entity category type is matched explicitly, and the order of cases does not
            // affect the result. Several entity types share one contract value, so this mapping
            // cannot be reversed on its own: the contract value does not carry enough information
            // to recover the original entity type.
            switch (type)
            {
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.Entitlement:
                    return Contracts.PayrollCategoryType.Entitlement;
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.Deduction:
                    return Contracts.PayrollCategoryType.Deduction;
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.SuperannuationContribution:
                    return Contracts.PayrollCategoryType.Superannuation;
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.Expense:
                    return Contracts.PayrollCategoryType.Expense;
                // The entity member SuperannuationGuarranteeCharge is surfaced to API callers as
                // SuperGuaranteeCharge. Code that compares contract values must use the contract
                // name, not the entity one.
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.SuperannuationGuarranteeCharge:
                    return Contracts.PayrollCategoryType.SuperGuaranteeCharge;
                // These three cases fall through together, so a PreTaxDeduction, a
                // PostTaxDeduction and a SuperannuationExpense entity all come out as
                // PostTaxDeduction. For example, a pre-tax salary sacrifice category reads as
                // PostTaxDeduction in the API. Consumers that need the finer distinction must read
                // it from another field.
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.PreTaxDeduction:
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.PostTaxDeduction:
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.SuperannuationExpense:
                    return Contracts.PayrollCategoryType.PostTaxDeduction;
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.Wage:
                    return Contracts.PayrollCategoryType.Wage;
                // PayrollCategoryType here is the using alias for the entity enum, so these cases
                // belong to the same switch type as the fully qualified cases above.
                case PayrollCategoryType.Reportable:
                    return Contracts.PayrollCategoryType.Reportable;
                case PayrollCategoryType.Tax:
                    return Contracts.PayrollCategoryType.Tax;
                // Any entity value not listed above lands here, including a numeric value cast
                // into the enum that has no named member. The method therefore never throws;
                // unknown input is reported as Undefined.
                default:
                    return Contracts.PayrollCategoryType.Undefined;
            }
        }

        /// <summary>
        /// The convert to API STP category.
        /// </summary>
        /// <param name="stpCategory">
        /// The STP category.
        /// </param>
        /// <returns>
        /// The API STP category.
        /// </returns>
        public static Contracts.STPCategory ConvertToApiStpCategory(this STPCategory stpCategory)
        {
            // Each named entity STP category maps to the contract member with the same name, one
            // to one. A member added to the entity enum but not given a case here silently becomes
            // None rather than failing.
            switch (stpCategory)
            {
                case STPCategory.None:
                    return Contracts.STPCategory.None;
                case STPCategory.EmploymentTerminationPayment:
                    return Contracts.STPCategory.EmploymentTerminationPayment;
                case STPCategory.ExemptForeignEmployment:
                    return Contracts.STPCategory.ExemptForeignEmployment;
                case STPCategory.FringeBenefit:
                    return Contracts.STPCategory.FringeBenefit;
                case STPCategory.GrossUpPaymentForTaxInst:
                    return Contracts.STPCategory.GrossUpPaymentForTaxInst;
                case STPCategory.GovernmentAndSchoolEducation:
                    return Contracts.STPCategory.GovernmentAndSchoolEducation;
                case STPCategory.GovernmentNewEntrantsAndParentching:
                    return Contracts.STPCategory.GovernmentNewEntrantsAndParentching;
                case STPCategory.Home:
                    return Contracts.STPCategory.Home;
                case STPCategory.LabourHireArrangement:
                    return Contracts.STPCategory.LabourHireArrangement;
                case STPCategory.Lump_A_BackpayAwardOrOrderOrg:
                    return Contracts.STPCategory.Lump_A_BackpayAwardOrOrderOrg;
                case STPCategory.Lump_B_UnusedLeaveFromForeignEmployer:
                    return Contracts.STPCategory.Lump_B_UnusedLeaveFromForeignEmployer;
                case STPCategory.Lump_D_EmploymentTerminationPayment:
                    return Contracts.STPCategory.Lump_D_EmploymentTerminationPayment;
                case STPCategory.Lump_D_Taxable:
                    return Contracts.STPCategory.Lump_D_Taxable;
                case STPCategory.Lump_D_GovernmentOrModifyPayment:
                    return Contracts.STPCategory.Lump_D_GovernmentOrModifyPayment;
                case STPCategory.NotPAYG:
                    return Contracts.STPCategory.NotPAYG;
                case STPCategory.Primary:
                    return Contracts.STPCategory.Primary;
                case STPCategory.PSPreEmployment:
                    return Contracts.STPCategory.PSPreEmployment;
                case STPCategory.PSPhotoTraineeship:
                    return Contracts.STPCategory.PSPhotoTraineeship;
                case STPCategory.ReportablePaymentsFromJobkeeper:
                    return Contracts.STPCategory.ReportablePaymentsFromJobkeeper;
                case STPCategory.Secondary:
                    return Contracts.STPCategory.Secondary;
                case STPCategory.OtherUniformTaxable:
                    return Contracts.STPCategory.OtherUniformTaxable;
                case STPCategory.WhollyPrivateIndigenousCorp:
                    return Contracts.STPCategory.WhollyPrivateIndigenousCorp;
                case STPCategory.GovernmentAndSchoolEducationOther:
                    return Contracts.STPCategory.GovernmentAndSchoolEducationOther;
                case STPCategory.NotReportable:
                    return Contracts.STPCategory.NotReportable;
                case STPCategory.DirectorsFees:
                    return Contracts.STPCategory.DirectorsFees;
                case STPCategory.Lump_E_PriorYearBackpay:
                    return Contracts.STPCategory.Lump_E_PriorYearBackpay;
                case STPCategory.Lump_W_ReturnToWorkPayment:
                    return Contracts.STPCategory.Lump_W_ReturnToWorkPayment;
                // The fallback is None, the same value an explicit STPCategory.None produces. A
                // caller therefore cannot tell an unmapped category apart from one that really has
                // no STP category.
                default:
                    return Contracts.STPCategory.None;
            }
        }

        /// <summary>
        /// The convert API type to huxley.
        /// </summary>
        /// <param name="stpCategory">
        /// The STP category.
        /// </param>
        /// <returns>
        /// The <see cref="STPCategory"/>.
        /// </returns>
        public static STPCategory ConvertFromApiStpCategory(this Contracts.STPCategory stpCategory)
        {
            // This is the inverse of ConvertToApiStpCategory. Every member listed there is listed
            // here too, so a listed value survives a round trip unchanged. For example,
            // Lump_W_ReturnToWorkPayment converts out and back to Lump_W_ReturnToWorkPayment.
            switch (stpCategory)
            {
                case Contracts.STPCategory.None:
                    return STPCategory.None;
                case Contracts.STPCategory.EmploymentTerminationPayment:
                    return STPCategory.EmploymentTerminationPayment;
                case Contracts.STPCategory.ExemptForeignEmployment:
                    return STPCategory.ExemptForeignEmployment;
                case Contracts.STPCategory.FringeBenefit:
                    return STPCategory.FringeBenefit;
                case Contracts.STPCategory.GrossUpPaymentForTaxInst:
                    return STPCategory.GrossUpPaymentForTaxInst;
                case Contracts.STPCategory.GovernmentAndSchoolEducation:
                    return STPCategory.GovernmentAndSchoolEducation;
                case Contracts.STPCategory.GovernmentNewEntrantsAndParentching:
                    return STPCategory.GovernmentNewEntrantsAndParentching;
                case Contracts.STPCategory.Home:
                    return STPCategory.Home;
                case Contracts.STPCategory.LabourHireArrangement:
                    return STPCategory.LabourHireArrangement;
                case Contracts.STPCategory.Lump_A_BackpayAwardOrOrderOrg:
                    return STPCategory.Lump_A_BackpayAwardOrOrderOrg;
                case Contracts.STPCategory.Lump_B_UnusedLeaveFromForeignEmployer:
                    return STPCategory.Lump_B_UnusedLeaveFromForeignEmployer;
                case Contracts.STPCategory.Lump_D_EmploymentTerminationPayment:
                    return STPCategory.Lump_D_EmploymentTerminationPayment;
                case Contracts.STPCategory.Lump_D_Taxable:
                    return STPCategory.Lump_D_Taxable;
                case Contracts.STPCategory.Lump_D_GovernmentOrModifyPayment:
                    return STPCategory.Lump_D_GovernmentOrModifyPayment;
                case Contracts.STPCategory.NotPAYG:
                    return STPCategory.NotPAYG;
                case Contracts.STPCategory.Primary:
                    return STPCategory.Primary;
                case Contracts.STPCategory.PSPreEmployment:
                    return STPCategory.PSPreEmployment;
                case Contracts.STPCategory.PSPhotoTraineeship:
                    return STPCategory.PSPhotoTraineeship;
                case Contracts.STPCategory.ReportablePaymentsFromJobkeeper:
                    return STPCategory.ReportablePaymentsFromJobkeeper;
                case Contracts.STPCategory.Secondary:
                    return STPCategory.Secondary;
                case Contracts.STPCategory.OtherUniformTaxable:
                    return STPCategory.OtherUniformTaxable;
                case Contracts.STPCategory.WhollyPrivateIndigenousCorp:
                    return STPCategory.WhollyPrivateIndigenousCorp;
                case Contracts.STPCategory.GovernmentAndSchoolEducationOther:
                    return STPCategory.GovernmentAndSchoolEducationOther;
                case Contracts.STPCategory.NotReportable:
                    return STPCategory.NotReportable;
                case Contracts.STPCategory.DirectorsFees:
                    return STPCategory.DirectorsFees;
                case Contracts.STPCategory.Lump_E_PriorYearBackpay:
                    return STPCategory.Lump_E_PriorYearBackpay;
                case Contracts.STPCategory.Lump_W_ReturnToWorkPayment:
                    return STPCategory.Lump_W_ReturnToWorkPayment;
                // Unknown contract values map to the entity None, mirroring the outbound fallback.
                // An unrecognised value sent by an API client is stored as None without raising an
                // error.
                default:
                    return STPCategory.None;
            }
        }

        /// <summary>
        /// Converts the payroll category entitlement calculation basis
        /// </summary>
        /// <param name="calculationBasis">The calculation basis.</param>
        /// <returns>The Payroll category accrual type</returns>
        public static PayrollCategoryEntitlementCalculationBasisType FromEntitlementCalculationBasis(this EntitlementCalculationBasis calculationBasis)
        {
            // Only the three flat-rate bases have entitlement counterparts. Any other
            // EntitlementCalculationBasis value, or an out-of-range number, becomes Undefined.
            switch (calculationBasis)
            {
                case EntitlementCalculationBasis.FlatRateFromHourly:
                    return PayrollCategoryEntitlementCalculationBasisType.FlatRateFromHourly;
                case EntitlementCalculationBasis.FlatRateFromQuantity:
                    return PayrollCategoryEntitlementCalculationBasisType.FlatRateFromQuantity;
                case EntitlementCalculationBasis.FlatRateFromBaseRate:
                    return PayrollCategoryEntitlementCalculationBasisType.FlatRateFromBaseRate;
                default:
                    return PayrollCategoryEntitlementCalculationBasisType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category deduction calculation basis
        /// </summary>
        /// <param name="calculationBasis">The calculation basis.</param>
        /// <returns>The Payroll category deduction type</returns>
        public static PayrollCategoryDeductionCalculationBasisType FromDeductionCalculationBasis(this DeductionCalculationBasis calculationBasis)
        {
            // The deduction mapping has the same three flat-rate bases as the entitlement mapping
            // but targets a separate contract enum. A change to one does not affect the other, so
            // both must be kept in step by hand.
            switch (calculationBasis)
            {
                case DeductionCalculationBasis.FlatRateFromHourly:
                    return PayrollCategoryDeductionCalculationBasisType.FlatRateFromHourly;
                case DeductionCalculationBasis.FlatRateFromQuantity:
                    return PayrollCategoryDeductionCalculationBasisType.FlatRateFromQuantity;
                case DeductionCalculationBasis.FlatRateFromBaseRate:
                    return PayrollCategoryDeductionCalculationBasisType.FlatRateFromBaseRate;
                default:
                    return PayrollCategoryDeductionCalculationBasisType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category expense calculation basis
        /// </summary>
        /// <param name="calculationBasis">The calculation basis.</param>
        /// <returns>The Payroll category expense type</returns>
        public static PayrollCategoryExpenseCalculationBasisType FromExpenseCalculationBasis(this ExpenseCalculationBasis calculationBasis)
        {
            // Expenses support only FlatAmount and HoursWorked. Every other expense basis is
            // reported as Undefined.
            switch (calculationBasis)
            {
                case ExpenseCalculationBasis.FlatAmount:
                    return PayrollCategoryExpenseCalculationBasisType.FlatAmount;
                case ExpenseCalculationBasis.HoursWorked:
                    return PayrollCategoryExpenseCalculationBasisType.HoursWorked;
                default:
                    return PayrollCategoryExpenseCalculationBasisType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category superannuation calculation basis
        /// </summary>
        /// <param name="calculationBasis">The calculation basis.</param>
        /// <returns>The API superannuation calculation basis</returns>
        public static PayrollCategorySuperannuationCalculationBasisType FromSuperannuationCalculationBasis(this SuperannuationCalculationBasis calculationBasis)
        {
            // Superannuation is the only mapping here that accepts both FlatAmount and the three
            // flat-rate bases. Values outside these four fall to Undefined.
            switch (calculationBasis)
            {
                case SuperannuationCalculationBasis.FlatAmount:
                    return PayrollCategorySuperannuationCalculationBasisType.FlatAmount;
                case SuperannuationCalculationBasis.FlatRateFromHourly:
                    return PayrollCategorySuperannuationCalculationBasisType.FlatRateFromHourly;
                case SuperannuationCalculationBasis.FlatRateFromBaseRate:
                    return PayrollCategorySuperannuationCalculationBasisType.FlatRateFromBaseRate;
                case SuperannuationCalculationBasis.FlatRateFromQuantity:
                    return PayrollCategorySuperannuationCalculationBasisType.FlatRateFromQuantity;
                default:
                    return PayrollCategorySuperannuationCalculationBasisType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category deduction limit
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <returns>The Payroll category deduction limit type</returns>
        public static PayrollCategoryDeductionLimitType ToDeductionLimit(this PayrollCategoryLimit limit)
        {
            // PayrollCategoryLimit is shared by deductions, expenses and superannuation. It is
            // converted by three separate methods, each with the same three cases and an Undefined
            // fallback. Adding a new limit kind means updating all three, or the new kind reads as
            // Undefined in whichever was missed.
            switch (limit)
            {
                case PayrollCategoryLimit.Percentage:
                    return PayrollCategoryDeductionLimitType.Percentage;
                case PayrollCategoryLimit.FlatRate:
                    return PayrollCategoryDeductionLimitType.FlatRate;
                case PayrollCategoryLimit.FlatRateEachPeriod:
                    return PayrollCategoryDeductionLimitType.FlatRateEachPeriod;
                default:
                    return PayrollCategoryDeductionLimitType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category expense limit
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <returns>The Payroll category expense limit type</returns>
        public static PayrollCategoryExpenseLimitType ToExpenseLimit(this PayrollCategoryLimit limit)
        {
            // This uses the same case set as ToDeductionLimit, but the result is the expense limit
            // enum.
            switch (limit)
            {
                case PayrollCategoryLimit.Percentage:
                    return PayrollCategoryExpenseLimitType.Percentage;
                case PayrollCategoryLimit.FlatRate:
                    return PayrollCategoryExpenseLimitType.FlatRate;
                case PayrollCategoryLimit.FlatRateEachPeriod:
                    return PayrollCategoryExpenseLimitType.FlatRateEachPeriod;
                default:
                    return PayrollCategoryExpenseLimitType.Undefined;
            }
        }

        /// <summary>
        /// Converts the payroll category superannuation limit
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <returns>The Payroll category superannuation limit type</returns>
        public static PayrollCategorySuperannuationLimitType ToSuperannuationLimit(this PayrollCategoryLimit limit)
        {
            // This uses the same case set again, producing the superannuation limit enum.
            switch (limit)
            {
                case PayrollCategoryLimit.Percentage:
                    return PayrollCategorySuperannuationLimitType.Percentage;
                case PayrollCategoryLimit.FlatRate:
                    return PayrollCategorySuperannuationLimitType.FlatRate;
                case PayrollCategoryLimit.FlatRateEachPeriod:
                    return PayrollCategorySuperannuationLimitType.FlatRateEachPeriod;
                default:
                    return PayrollCategorySuperannuationLimitType.Undefined;
            }
        }

        /// <summary>
        /// Converts the entitlement calculation basis period to an entitlement accrual period
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category accrual period</returns>
        public static PayrollCategoryEntitlementAccrualPeriod FromEntitlementCalculationBasisPeriod(this int basisPeriod)
        {
            // Unlike the other period converters, the input is a plain int, so each case casts the
            // enum member to int for comparison. For example, passing
            // (int)EntitlementCalculationBasisPeriod.Week returns Weekly. Any int that matches
            // none of the three cases, including zero if zero is not one of them, returns
            // Undefined.
            switch (basisPeriod)
            {
                case (int)EntitlementCalculationBasisPeriod.Annum:
                    return PayrollCategoryEntitlementAccrualPeriod.Annual;
                case (int)EntitlementCalculationBasisPeriod.Month:
                    return PayrollCategoryEntitlementAccrualPeriod.Monthly;
                case (int)EntitlementCalculationBasisPeriod.Week:
                    return PayrollCategoryEntitlementAccrualPeriod.Weekly;
                default:
                    return PayrollCategoryEntitlementAccrualPeriod.Undefined;
            }
        }

        /// <summary>
        /// Converts the deduction calculation basis period to a deduction accrual period
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category accrual period</returns>
        public static PayrollCategoryDeductionAccrualPeriod FromDeductionCalculationBasisPeriod(this DeductionCalculationBasisPeriod basisPeriod)
        {
            // Deductions accept a Day period, which the entitlement and expense converters do not
            // map. Day therefore becomes Daily here but would become Undefined in those methods.
            switch (basisPeriod)
            {
                case DeductionCalculationBasisPeriod.Annum:
                    return PayrollCategoryDeductionAccrualPeriod.Annual;
                case DeductionCalculationBasisPeriod.Month:
                    return PayrollCategoryDeductionAccrualPeriod.Monthly;
                case DeductionCalculationBasisPeriod.Week:
                    return PayrollCategoryDeductionAccrualPeriod.Weekly;
                case DeductionCalculationBasisPeriod.Day:
                    return PayrollCategoryDeductionAccrualPeriod.Daily;
                default:
                    return PayrollCategoryDeductionAccrualPeriod.Undefined;
            }
        }

        /// <summary>
        /// Converts the expense calculation basis period to an expense accrual period
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category accrual period</returns>
        public static PayrollCategoryExpenseAccrualPeriod FromExpenseCalculationBasisPeriod(this ExpenseCalculationBasisPeriod basisPeriod)
        {
            // Expenses map only Annum, Month and Week. Any other value, including a daily period
            // if one exists in this enum, returns Undefined.
            switch (basisPeriod)
            {
                case ExpenseCalculationBasisPeriod.Annum:
                    return PayrollCategoryExpenseAccrualPeriod.Annual;
                case ExpenseCalculationBasisPeriod.Month:
                    return PayrollCategoryExpenseAccrualPeriod.Monthly;
                case ExpenseCalculationBasisPeriod.Week:
                    return PayrollCategoryExpenseAccrualPeriod.Weekly;
                default:
                    return PayrollCategoryExpenseAccrualPeriod.Undefined;
            }
        }

        /// <summary>
        /// Converts the superannuation calculation basis period to a superannuation accrual period
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category accrual period</returns>
        public static PayrollCategorySuperannuationAccrualPeriod FromSuperannuationCalculationBasisPeriod(this SuperannuationCalculationBasisPeriod basisPeriod)
        {
            // Superannuation has the widest period set here. It adds Day and the per-pay Pay
            // period, which becomes PerPayPeriod.
            switch (basisPeriod)
            {
                case SuperannuationCalculationBasisPeriod.Annum:
                    return PayrollCategorySuperannuationAccrualPeriod.Annual;
                case SuperannuationCalculationBasisPeriod.Day:
                    return PayrollCategorySuperannuationAccrualPeriod.Daily;
                case SuperannuationCalculationBasisPeriod.Month:
                    return PayrollCategorySuperannuationAccrualPeriod.Monthly;
                case SuperannuationCalculationBasisPeriod.Pay:
                    // Pay is renamed to PerPayPeriod in the contract, so name-based comparisons
                    // across the two enums will not match for this member.
                    return PayrollCategorySuperannuationAccrualPeriod.PerPayPeriod;
                case SuperannuationCalculationBasisPeriod.Week:
                    return PayrollCategorySuperannuationAccrualPeriod.Weekly;
                default:
                    return PayrollCategorySuperannuationAccrualPeriod.Undefined;
            }
        }

        /// <summary>
        /// Gets the API contribution basis type.
        /// </summary>
        /// <param name="basis">The basis.</param>
        /// <param name="type">The type.</param>
        /// <returns>The <see cref="PayrollCategorySuperannuationContributionType"/>.</returns>
        public static PayrollCategorySuperannuationContributionType FromContributionBasis(this int basis, VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType type)
        {
            // The meaning of the raw int basis depends on the category type. The same number is
            // reinterpreted as a different enum for each type, and overload resolution on that
            // cast picks the matching private helper. Casting an int to an enum in C# does not
            // validate it, so unknown numbers pass through and are caught by the helper's
            // fallback. Any other category type, such as Wage or Deduction, returns Undefined
            // without inspecting basis at all.
            switch (type)
            {
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.SuperannuationExpense:
                    // For a superannuation expense, the basis is read as an expense contribution
                    // basis, such as gross amount or ordinary time earnings.
                    return FromSuperannuationContributionBasis((ExpensePayrollCategoryContributionBasis)basis);
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.PostTaxDeduction:
                    // For a post-tax deduction, the same int is read as an after-tax super
                    // deduction basis. Only its two lifetime health cover variants are recognised.
                    return FromSuperannuationContributionBasis((SuperDeductionAfterTaxContributionBasis)basis);
                case VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType.PreTaxDeduction:
                    // For a pre-tax deduction, the int is read as a before-tax super deduction
                    // basis, of which only SalaryEarnings is recognised.
                    return FromSuperannuationContributionBasis((SuperDeductionBeforeTaxContributionBasis)basis);
                default:
                    return PayrollCategorySuperannuationContributionType.Undefined;
            }
        }

        /// <summary>
        /// The from superannuation contribution basis.
        /// </summary>
        /// <param name="basis">The basis.</param>
        /// <returns>The <see cref="PayrollCategorySuperannuationContributionType"/>.</returns>
        private static PayrollCategorySuperannuationContributionType FromSuperannuationContributionBasis(ExpensePayrollCategoryContributionBasis basis)
        {
            // This switch has no default branch. Every unmatched value leaves the switch and
            // reaches the shared Undefined return below.
            switch (basis)
            {
                case ExpensePayrollCategoryContributionBasis.GrossAmount:
                    return PayrollCategorySuperannuationContributionType.GrossAmount;
                case ExpensePayrollCategoryContributionBasis.SuperBalance:
                    return PayrollCategorySuperannuationContributionType.SuperBalance;
                case ExpensePayrollCategoryContributionBasis.BasicEarnings:
                    return PayrollCategorySuperannuationContributionType.BasicEarnings;
                case ExpensePayrollCategoryContributionBasis.OrdinaryTimeEarnings:
                    return PayrollCategorySuperannuationContributionType.OrdinaryTimeEarnings;
            }

            // This is reached for any expense contribution basis not named above, including
            // out-of-range numbers produced by the int cast in FromContributionBasis.
            return PayrollCategorySuperannuationContributionType.Undefined;
        }

        /// <summary>
        /// The from superannuation contribution basis.
        /// </summary>
        /// <param name="basis">The basis.</param>
        /// <returns>The <see cref="PayrollCategorySuperannuationContributionType"/>.</returns>
        private static PayrollCategorySuperannuationContributionType FromSuperannuationContributionBasis(SuperDeductionAfterTaxContributionBasis basis)
        {
            // Only the two lifetime health cover exemption values are recognised for after-tax
            // super deductions. Any other value falls through to Undefined.
            switch (basis)
            {
                case SuperDeductionAfterTaxContributionBasis.LifeTimeHealthCoverExemptionCard:
                    return PayrollCategorySuperannuationContributionType.LifeTimeHealthCoverExemptionCard;
                case SuperDeductionAfterTaxContributionBasis.LifeTimeHealthCoverExemptionCardAndDisabilityExemption:
                    return PayrollCategorySuperannuationContributionType.LifeTimeHealthCoverExemptionCardAndDisabilityExemption;
            }

            return PayrollCategorySuperannuationContributionType.Undefined;
        }

        /// <summary>
        /// The from superannuation contribution basis.
        /// </summary>
        /// <param name="basis">The basis.</param>
        /// <returns>The <see cref="PayrollCategorySuperannuationContributionType"/>.</returns>
        private static PayrollCategorySuperannuationContributionType FromSuperannuationContributionBasis(SuperDeductionBeforeTaxContributionBasis basis)
        {
            switch (basis)
            {
                // SalaryEarnings is the only before-tax basis with an API counterpart, so every
                // other before-tax basis is reported as Undefined.
                case SuperDeductionBeforeTaxContributionBasis.SalaryEarnings:
                    return PayrollCategorySuperannuationContributionType.SalaryEarnings;
            }

            return PayrollCategorySuperannuationContributionType.Undefined;
        }

        /// <summary>
        /// Converts the payroll category limit basis
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category limit accrual period</returns>
        public static PayrollCategoryLimitAccrualPeriod FromLimitBasisPeriod(this PayrollLimitBasisPeriod basisPeriod)
        {
            // Four limit periods are mapped: Annum, Day, Week and Pay. Anything else exits the
            // switch and returns Undefined.
            switch (basisPeriod)
            {
                case PayrollLimitBasisPeriod.Annum:
                    return PayrollCategoryLimitAccrualPeriod.Annual;
                case PayrollLimitBasisPeriod.Day:
                    return PayrollCategoryLimitAccrualPeriod.Daily;
                case PayrollLimitBasisPeriod.Week:
                    return PayrollCategoryLimitAccrualPeriod.Weekly;
                case PayrollLimitBasisPeriod.Pay:
                    return PayrollCategoryLimitAccrualPeriod.PerPayPeriod;
            }

            return PayrollCategoryLimitAccrualPeriod.Undefined;
        }

        /// <summary>
        /// Converts the payroll category SG limit basis
        /// </summary>
        /// <param name="basisPeriod">The basis period.</param>
        /// <returns>The Payroll category SG limit accrual period</returns>
        public static PayrollCategorySuperannuationLimitAccrualPeriod FromLimitBasisPeriod(this SuperLimitBasisPeriod basisPeriod)
        {
            // This overload is chosen when the receiver is a SuperLimitBasisPeriod rather than a
            // PayrollLimitBasisPeriod. It additionally maps Quarter, which the general limit
            // overload above has no case for.
            switch (basisPeriod)
            {
                case SuperLimitBasisPeriod.Annum:
                    return PayrollCategorySuperannuationLimitAccrualPeriod.Annual;
                case SuperLimitBasisPeriod.Day:
                    return PayrollCategorySuperannuationLimitAccrualPeriod.Daily;
                case SuperLimitBasisPeriod.Week:
                    return PayrollCategorySuperannuationLimitAccrualPeriod.Weekly;
                case SuperLimitBasisPeriod.Pay:
                    return PayrollCategorySuperannuationLimitAccrualPeriod.PerPayPeriod;
                case SuperLimitBasisPeriod.Quarter:
                    return PayrollCategorySuperannuationLimitAccrualPeriod.Quarterly;
            }

            return PayrollCategorySuperannuationLimitAccrualPeriod.Undefined;
        }

        /// <summary>
        /// Gets the API wage type from a wage payroll category.
        /// </summary>
        /// <param name="payrollCategory">
        /// The wage payroll category.
        /// </param>
        /// <returns>
        /// The <see cref="PayrollCategoryWageType"/>.
        /// </returns>
        public static PayrollCategoryWageType GetWageType(this PayrollCategoryWageDto payrollCategory)
        {
            // Only the two wage kinds are mapped, and any other WageType returns Undefined. A null
            // DTO throws NullReferenceException here when WageType is read.
            switch (payrollCategory.WageType)
            {
                case WagePayrollCategoryType.WorkHoursWage:
                    return PayrollCategoryWageType.WorkHourWage;
                case WagePayrollCategoryType.FixedSalaryWage:
                    return PayrollCategoryWageType.FixedSalaryWage;
            }

            return PayrollCategoryWageType.Undefined;
        }

        /// <summary>
        /// Gets the Huxley type from a payroll category wage API object
        /// </summary>
        /// <param name="payrollCategory">
        /// The wage payroll category.
        /// </param>
        /// <returns>
        /// The <see cref="WagePayrollCategoryType"/>.
        /// </returns>
        public static WagePayrollCategoryType GetWageType(this VALNEVIK.AccountRight.API.Version2.Contracts.PayrollCategoryWage payrollCategory)
        {
            // The inbound direction starts from WorkHoursWage instead of Undefined. A contract
            // wage of Undefined, or any unlisted value, is stored as a work-hours wage. For
            // example, a payload whose WageType is PayrollCategoryWageType.Undefined yields
            // WagePayrollCategoryType.WorkHoursWage.
            var type = WagePayrollCategoryType.WorkHoursWage;

            switch (payrollCategory.WageType)
            {
                case PayrollCategoryWageType.WorkHourWage:
                    type = WagePayrollCategoryType.WorkHoursWage;
                    break;
                case PayrollCategoryWageType.FixedSalaryWage:
                    type = WagePayrollCategoryType.FixedSalaryWage;
                    break;
            }

            return type;
        }

        /// <summary>
        /// This runs the exemption-link query for the given predicate and pairs each row's
        /// PayrollCategoryId with a link built from the exempt category's UID, description and
        /// mapped type. One category id can appear in many pairs, one per exemption row. ToList
        /// makes the fetch happen once here, rather than each time the result is enumerated.
        /// </summary>
        public static List<Tuple<int, PayrollCategoryLink>> GetExemptionLinks(this ApiAdapter adapter, IPredicate filterPredicate)
        {
            // The link's Type goes through GetPayrollCategoryType, so pre-tax, post-tax and
            // superannuation expense rows all appear with the PostTaxDeduction type.
            return adapter.FetchQuery<PayrollCategoryLinkDto>(ExemptionLinkQuery(filterPredicate))
                        .Select(x => new Tuple<int, PayrollCategoryLink>(x.PayrollCategoryId, new PayrollCategoryLink { UID = x.ExemptCategoryUid, Name = x.Description, Type = GetPayrollCategoryType(x.Type) }))
                        .ToList();
        }

        /// <summary>
        /// This uses the same row-to-pair projection as GetExemptionLinks, but the query comes from
        /// LinkedPayrollCategoriesQuery. Both queries return PayrollCategoryLinkDto rows, so the
        /// link's UID is still taken from ExemptCategoryUid.
        /// </summary>
        public static List<Tuple<int, PayrollCategoryLink>> GetLinkedPayrollCategories(this ApiAdapter adapter, IPredicate filterPredicate)
        {
            return adapter.FetchQuery<PayrollCategoryLinkDto>(LinkedPayrollCategoriesQuery(filterPredicate))
                        .Select(x => new Tuple<int, PayrollCategoryLink>(x.PayrollCategoryId, new PayrollCategoryLink { UID = x.ExemptCategoryUid, Name = x.Description, Type = GetPayrollCategoryType(x.Type) }))
                        .ToList();
        }

        /// <summary>
        /// This maps an entity category type to the kind of category a wage can be exempt from.
        /// Deduction becomes PreTaxDeduction, and SuperannuationGuarranteeCharge becomes Fringe.
        /// Callers must pass only these two types.
        /// </summary>
        public static WagesExemptPayrollCategoryType GetExemptPayrollCategoryType(this PayrollCategoryType type)
        {
            switch (type)
            {
                case PayrollCategoryType.Deduction:
                    return WagesExemptPayrollCategoryType.PreTaxDeduction;
                case PayrollCategoryType.SuperannuationGuarranteeCharge:
                    return WagesExemptPayrollCategoryType.Fringe;
                default:
                    // Every other category type, including Wage, Expense and the specific pre-tax
                    // or post-tax deduction types, raises InvalidOperationException with no
                    // message, so a caller cannot tell from the exception which type was rejected.
                    throw new System.InvalidOperationException();
            }
        }
    }
}
