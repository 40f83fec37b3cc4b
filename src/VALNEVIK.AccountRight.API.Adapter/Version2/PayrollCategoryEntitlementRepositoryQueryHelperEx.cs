/*
 * Loads entitlement payroll categories and maps each DTO row to a PayrollCategoryEntitlement
 * contract. GetEntities first loads exemption links and linked wage categories for the same filter
 * into instance dictionaries keyed by record id, then defers to the base class; MapEntity reads
 * them per row. Only one aliased left join is added, for the category referenced by a percentage
 * calculation basis.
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
    internal class PayrollCategoryEntitlementRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategoryEntitlement, PayrollCategoryEntitlementDto>
    {
        /// <summary>
        /// Both dictionaries map a payroll category record id to its link list and are replaced on
        /// each GetEntities call.
        /// </summary>
        private Dictionary<int, List<PayrollCategoryLink>> _exemptions;
        private Dictionary<int, List<PayrollCategoryLink>> _linked;

        /// <summary>
        /// A single alias suffices, since only the calculation basis category is joined here.
        /// </summary>
        private const string AliasPayrollCategory = "alias_payrollcategory";

        public PayrollCategoryEntitlementRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Restricts the query to payroll categories whose type is Entitlement.
        /// </summary>
        protected override IPredicate PayrollCategoryFilter()
        {
            return PayrollCategoryFields.Type == PayrollCategoryType.Entitlement;
        }

        protected override IEnumerable<PayrollCategoryEntitlement> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                _exemptions = apiAdapter.GetExemptionLinks(filterPredicate)
                                        .GroupBy(x => x.Item1)
                                        .ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());

                // Same grouping as the exemptions: pairs sharing Item1 collect into one list under
                // that record id.
                _linked = apiAdapter.GetLinkedPayrollCategories(filterPredicate)
                                    .GroupBy(x => x.Item1)
                                    .ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());
            }

            // The dictionaries are set before base.GetEntities runs because MapEntity dereferences
            // both.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override Expression<Func<PayrollCategoryEntitlementDto>> CombinedExpression()
        {
            var combiner = new Combiner<PayrollCategoryEntitlementDto>
                               (base.CombinedExpression(),
                                PayrollCategoriesExpression());

            return combiner.CombinedExpression;
        }

        protected override void MapEntity(PayrollCategoryEntitlement entity, PayrollCategoryEntitlementDto x)
        {
            entity.PrintOnPayAdvice = x.PrintOnPayAdvice;
            entity.CarryEntitlementOverToNextYear = x.EndYearCarryOverEntitlement;

            // Type is always set from the DTO basis; the percentage and fixed hours branches below
            // each fill their own members, and any other basis type leaves only Type set.
            var calculationBasis = new PayrollCategoryEntitlementCalculationBasis { Type = x.CalculationBasis.FromEntitlementCalculationBasis() };

            if (calculationBasis.Type == PayrollCategoryEntitlementCalculationBasisType.PercentageOfPayrollCategory)
            {
                calculationBasis.PercentageOf = x.CalculationBasisPercentage;
                calculationBasis.PayrollCategory = new PayrollCategoryLink()
                {
                    UID = x.CalculationBasisPayrollCategoryUID,
                    Name = x.CalculationBasisPayrollCategoryDescription,
                    Type = x.CalculationBasisPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (calculationBasis.Type == PayrollCategoryEntitlementCalculationBasisType.FixedHoursOfHoursWorked)
            {
                calculationBasis.FixedHoursOf = x.CalculationBasisHours;
                // CalculationBasisPeriod is an int in the DTO and becomes the contract's accrual
                // period here.
                calculationBasis.AccrualPeriod = x.CalculationBasisPeriod.FromEntitlementCalculationBasisPeriod();
            }

            entity.CalculationBasis = calculationBasis;

            // Records with no linked categories or exemptions get null, not an empty list.
            entity.LinkedPayrollCategoryWages = _linked.ContainsKey(x.RecordId) ? _linked[x.RecordId] : null;
            entity.Exemptions = _exemptions.ContainsKey(x.RecordId) ? _exemptions[x.RecordId] : null;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Left join, so entitlements without a calculation basis category still come back; the
            // aliased RecordId is matched to CalculationBasisPayrollCategoryId.
            return currentJoinOperand.LeftJoin(factory.PayrollCategory.As(AliasPayrollCategory)
                                                      .On(PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory) == PayrollCategoryFields.CalculationBasisPayrollCategoryId));
        }
    }
}
