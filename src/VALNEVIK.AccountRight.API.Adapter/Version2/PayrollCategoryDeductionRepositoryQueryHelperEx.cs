/*
 * Loads deduction payroll categories and maps each DTO row to a PayrollCategoryDeduction contract.
 * GetEntities first loads the account links, and the exemption links for the same filter, into
 * instance dictionaries, then defers to the base class; MapEntity reads those dictionaries for
 * each row. The projection is widened with PayrollCategoriesExpression, and two aliased left joins
 * bring in the categories named by the calculation basis and by the limit. The dictionaries are
 * instance state, so each GetEntities call replaces what the previous call loaded.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class PayrollCategoryDeductionRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategoryDeduction, PayrollCategoryDeductionDto>
    {
        /// <summary>
        /// Exemption links keyed by the record id of the payroll category they belong to; filled in
        /// GetEntities and read in MapEntity.
        /// </summary>
        private Dictionary<int, List<PayrollCategoryLink>> _exemptions;

        /// <summary>
        /// Account links keyed by account id, used to resolve each deduction's payable account.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;

        /// <summary>
        /// Two separate aliases are needed because the PayrollCategory table is joined twice, once
        /// for the calculation basis category and once for the limit category.
        /// </summary>
        private const string AliasPayrollCategory = "alias_payrollcategory";
        private const string AliasPayrollCategory2 = "alias_payrollcategory2";

        public PayrollCategoryDeductionRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Restricts the query to payroll categories whose type is Deduction.
        /// </summary>
        protected override IPredicate PayrollCategoryFilter()
        {
            return PayrollCategoryFields.Type == PayrollCategoryType.Deduction;
        }

        protected override IEnumerable<PayrollCategoryDeduction> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);

                // Groups (record id, link) pairs by record id, so (5, A), (5, B), (7, C) become
                // {5: [A, B], 7: [C]}; ToDictionary meets no duplicate keys because GroupBy has
                // already merged them.
                _exemptions = apiAdapter.GetExemptionLinks(filterPredicate)
                                        .GroupBy(x => x.Item1)
                                        .ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());
            }

            // Both dictionaries are filled before base.GetEntities runs, because MapEntity
            // dereferences them and would throw on null.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(PayrollCategoryDeduction entity, PayrollCategoryDeductionDto x)
        {
            // A null AccountId is looked up as key 0, and any key missing from _accountLinks makes
            // the Dictionary indexer throw KeyNotFoundException.
            entity.PayableAccount = _accountLinks[x.AccountId ?? 0];

            entity.CalculationBasis = BuildCalculationBasis(x);


            entity.Limit = BuildLimit(x);

            //Exemption-specific mapping
            entity.Exemptions = _exemptions.ContainsKey(x.RecordId) ? _exemptions[x.RecordId] : null;
        }

        /// <summary>
        /// Builds calculation Basis based on settings in Huxley DTO
        /// </summary>
        private static PayrollCategoryDeductionCalculationBasis BuildCalculationBasis(PayrollCategoryDeductionDto x)
        {
            // Type is always set; the other members are filled only for the two basis types
            // checked below and stay at their defaults for any other type.
            var calculationBasis = new PayrollCategoryDeductionCalculationBasis { Type = x.CalculationBasis.FromDeductionCalculationBasis() };

            if (calculationBasis.Type == PayrollCategoryDeductionCalculationBasisType.PercentageOfPayrollCategory)
            {
                // For example a DTO with basis percentage 5 yields PercentageOf 5 and a link built
                // from the joined category's UID, description and converted type.
                calculationBasis.PercentageOf = x.CalculationBasisPercentage;
                calculationBasis.PayrollCategory = new PayrollCategoryLink()
                {
                    UID = x.CalculationBasisPayrollCategoryUID,
                    Name = x.CalculationBasisPayrollCategoryDescription,
                    Type = x.CalculationBasisPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (calculationBasis.Type == PayrollCategoryDeductionCalculationBasisType.FixedDollarsOfHoursWorked)
            {
                calculationBasis.FixedDollarsOf = x.CalculationBasisAmount;
                calculationBasis.AccrualPeriod = x.CalculationBasisPeriod.FromDeductionCalculationBasisPeriod();
            }

            return calculationBasis;
        }

        /// <summary>
        /// Builds Limit Basis based on Huxley DTO settings
        /// </summary>
        private static PayrollCategoryDeductionLimit BuildLimit(PayrollCategoryDeductionDto x)
        {
            // Mirrors BuildCalculationBasis: Type always comes from LimitType, the percentage and
            // category fields are filled only for PercentageOfPayrollCategory, and amount with
            // period only for FixedDollars; any other limit type leaves just Type set.
            var limit = new PayrollCategoryDeductionLimit { Type = x.LimitType.ToDeductionLimit() };

            if (limit.Type == PayrollCategoryDeductionLimitType.PercentageOfPayrollCategory)
            {
                limit.PercentageOf = x.LimitPercentage;
                limit.PayrollCategory = new PayrollCategoryLink()
                {
                    UID = x.LimitPayrollCategoryUID,
                    Name = x.LimitPayrollCategoryDescription,
                    Type = x.LimitPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (limit.Type == PayrollCategoryDeductionLimitType.FixedDollars)
            {
                limit.FixedDollarsOf = x.LimitAmount;
                limit.AccrualPeriod = x.LimitPeriod.FromLimitBasisPeriod();
            }
            return limit;
        }

        protected override Expression<Func<PayrollCategoryDeductionDto>> CombinedExpression()
        {
            // Merges the base projection with PayrollCategoriesExpression into a single expression
            // that produces one PayrollCategoryDeductionDto per row.
            var combiner = new Combiner<PayrollCategoryDeductionDto>
                               (base.CombinedExpression(),
                                PayrollCategoriesExpression());

            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Left joins keep deductions whose calculation basis or limit category id matches no
            // row; each join compares an aliased copy's RecordId with the matching foreign id on
            // the main PayrollCategory row.
            return currentJoinOperand.LeftJoin(factory.PayrollCategory.As(AliasPayrollCategory)
                                                      .On(PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory) == PayrollCategoryFields.CalculationBasisPayrollCategoryId))
                                     .LeftJoin(factory.PayrollCategory.As(AliasPayrollCategory2)
                                                      .On(PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory2) == PayrollCategoryFields.LimitPayrollCategoryId));
        }
    }
}
