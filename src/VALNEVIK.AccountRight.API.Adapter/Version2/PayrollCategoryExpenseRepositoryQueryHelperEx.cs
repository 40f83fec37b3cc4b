/*
 * Reads expense-type payroll categories for one company file and maps each projected row onto a
 * PayrollCategoryExpense. GetEntities first loads every account link, plus the exemption links
 * that match the filter, into two instance dictionaries. It then disposes that adapter and hands
 * off to the base fetch. MapEntity reads both dictionaries, so it depends on GetEntities having
 * filled them in the same instance beforehand. The calculation basis and the limit are each
 * rebuilt from flat DTO columns, and only the members that belong to the chosen type are set. Two
 * aliased left joins bring in the category rows that the basis and the limit refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.RelationClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PayrollCategoryExpenseRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategoryExpense, PayrollCategoryExpenseDto>
    {
        /// <summary>
        /// Exemption links keyed by the record id of the category they belong to; replaced on every
        /// GetEntities call.
        /// </summary>
        private Dictionary<int, List<PayrollCategoryLink>> _exemptions;
        /// <summary>
        /// Every account link keyed by account record id, reloaded on each GetEntities call and
        /// used to resolve both the expense and the payable account.
        /// </summary>
        private Dictionary<int, AccountLink> _accountLinks;

        public PayrollCategoryExpenseRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Two distinct aliases let the PayrollCategory table be joined twice in one query, once
        /// for the calculation basis and once for the limit.
        /// </summary>
        private const string AliasPayrollCategory = "alias_payrollcategory";
        private const string AliasPayrollCategory2 = "alias_payrollcategory2";

        protected override IPredicate PayrollCategoryFilter()
        {
            return PayrollCategoryFields.Type == PayrollCategoryType.Expense;
        }

        protected override IEnumerable<PayrollCategoryExpense> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var api = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = api.GetAccountLinks();
                // Groups the (category id, link) pairs by category id, e.g. (5, A), (5, B), (7, C)
                // becomes {5: [A, B], 7: [C]}.
                _exemptions = api.GetExemptionLinks(filterPredicate)
                    .GroupBy(x => x.Item1)
                    .ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());
            }
            // Both lookups are assigned before the base fetch runs, which MapEntity relies on.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(PayrollCategoryExpense entity, PayrollCategoryExpenseDto x)
        {
            // A null account id is looked up as key 0, and the dictionary indexer throws
            // KeyNotFoundException for any id absent from _accountLinks.
            entity.ExpenseAccount = _accountLinks[x.ExpenseAccountId.GetValueOrDefault()];
            entity.PayableAccount = _accountLinks[x.AccountId.GetValueOrDefault()];
            entity.PrintOnPayAdvice = x.PrintOnPayAdvice;
            entity.CalculationBasis = BuildCalculationBasis(x);
            entity.Limit = BuildLimit(x);
            entity.Threshold = x.Threshold;
            // A category with no exemption rows gets null, not an empty list.
            entity.Exemptions = _exemptions.ContainsKey(x.RecordId) ? _exemptions[x.RecordId] : null;
        }

        /// <summary>
        /// CategoryBalance fills the percentage and the referenced category, and FixedDollars fills
        /// the amount and the accrual period. Any other type leaves all four unset, e.g. a
        /// FixedDollars row with amount 20 yields FixedDollarsOf 20 and a null PayrollCategory.
        /// </summary>
        private static PayrollCategoryExpenseCalculationBasis BuildCalculationBasis(PayrollCategoryExpenseDto x)
        {
            var calcBasis = new PayrollCategoryExpenseCalculationBasis
            {
                Type = x.CalculationBasis.FromExpenseCalculationBasis()
            };

            if (calcBasis.Type == PayrollCategoryExpenseCalculationBasisType.CategoryBalance)
            {
                calcBasis.PercentageOf = x.CalculationBasisPercentage;
                calcBasis.PayrollCategory = new PayrollCategoryLink
                {
                    UID = x.CalculationBasisPayrollCategoryUID,
                    Name = x.CalculationBasisPayrollCategoryDescription,
                    Type = x.CalculationBasisPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (calcBasis.Type == PayrollCategoryExpenseCalculationBasisType.FixedDollars)
            {
                calcBasis.FixedDollarsOf = x.CalculationBasisAmount;
                calcBasis.AccrualPeriod = x.CalculationBasisPeriod.FromExpenseCalculationBasisPeriod();
            }

            return calcBasis;
        }

        /// <summary>
        /// Follows the same rule as the calculation basis: only the members for the decoded limit
        /// type are copied from the Limit columns, and any other type returns an object with just
        /// Type set.
        /// </summary>
        private static PayrollCategoryExpenseLimit BuildLimit(PayrollCategoryExpenseDto x)
        {
            var limit = new PayrollCategoryExpenseLimit
            {
                Type = x.LimitType.ToExpenseLimit()
            };

            if (limit.Type == PayrollCategoryExpenseLimitType.CategoryBalance)
            {
                limit.PercentageOf = x.LimitPercentage;
                limit.PayrollCategory = new PayrollCategoryLink
                {
                    UID = x.LimitPayrollCategoryUID,
                    Name = x.LimitPayrollCategoryDescription,
                    Type = x.LimitPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (limit.Type == PayrollCategoryExpenseLimitType.FixedDollars)
            {
                limit.FixedDollarsOf = x.LimitAmount;
                limit.AccrualPeriod = x.LimitPeriod.FromLimitBasisPeriod();
            }

            return limit;
        }

        protected override Expression<Func<PayrollCategoryExpenseDto>> CombinedExpression()
        {
            var combiner = new Combiner<PayrollCategoryExpenseDto>(
                base.CombinedExpression(),
                PayrollCategoriesExpression()
            );
            return combiner.CombinedExpression;
        }

        /// <summary>
        /// Left joins keep categories whose basis or limit refers to no other category; the aliased
        /// columns for those rows come back null.
        /// </summary>
        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            return currentJoinOperand
                .LeftJoin(factory.PayrollCategory.As(AliasPayrollCategory).On(PayrollCategoryFields.CalculationBasisPayrollCategoryId == PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory)))
                .LeftJoin(factory.PayrollCategory.As(AliasPayrollCategory2).On(PayrollCategoryFields.LimitPayrollCategoryId == PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory2)));
        }
    }
}
