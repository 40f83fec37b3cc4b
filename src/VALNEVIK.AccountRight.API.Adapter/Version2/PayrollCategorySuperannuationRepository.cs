/*
 * Defines the flat row shape and read-only repository for superannuation payroll categories, plus
 * the query helper that turns those rows into PayrollCategorySuperannuation entities. The helper
 * selects three superannuation category types. In GetEntities it loads all account links and the
 * matching exemption links into instance dictionaries before the base fetch, and MapEntity then
 * resolves account ids and exemptions from those dictionaries. The calculation basis and the limit
 * are rebuilt from paired columns, filling only the members that suit each chosen type. Two
 * aliased left joins on PayrollCategory supply the categories that the basis and the limit point
 * at.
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
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using InPredicateProducers = SD.LLBLGen.Pro.QuerySpec.InPredicateProducers;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// One flat row per category. The CalculationBasis columns and the Limit columns each describe
    /// a setting whose meaningful subset depends on its own type value; BuildCalculationBasis and
    /// BuildLimit read them.
    /// </summary>
    public class PayrollCategorySuperannuationDto : PayrollCategoryDto
    {
        public SuperannuationCalculationBasis CalculationBasis { get; set; }        
        public decimal CalculationBasisPercentage { get; set; }
        public Guid CalculationBasisPayrollCategoryUID { get; set; }        
        public PayrollCategoryType CalculationBasisPayrollCategoryType { get; set; }        
        public string CalculationBasisPayrollCategoryDescription { get; set; }
        public decimal CalculationBasisAmount { get; set; }        
        public SuperannuationCalculationBasisPeriod CalculationBasisPeriod { get; set; }
        public PayrollCategoryLimit LimitType { get; set; }
        public decimal LimitPercentage { get; set; }
        public Guid LimitPayrollCategoryUID { get; set; }
        public PayrollCategoryType LimitPayrollCategoryType { get; set; }
        public string LimitPayrollCategoryDescription { get; set; }
        public decimal LimitAmount { get; set; }        
        public SuperLimitBasisPeriod LimitPeriod { get; set; }
        public decimal Threshold { get; set; }
        /// <summary>
        /// Nullable; when null, MapEntity looks the account up under key 0.
        /// </summary>
        public int? ExpenseAccountId { get; set; }
        public bool PrintOnPayAdvice { get; set; }
        /// <summary>
        /// Held as an int and decoded together with the category Type into ContributionType.
        /// </summary>
        public int ContributionBasis { get; set; }
        public decimal CalculationBasisExclusion { get; set; }
    }

    /// <summary>
    /// Wires a new superannuation query helper into the read-only base repository, handing the same
    /// log writer to both.
    /// </summary>
    public class PayrollCategorySuperannuationRepository : ReadableRepositoryEx<PayrollCategorySuperannuation>
    {
        public PayrollCategorySuperannuationRepository(IApiRequestLogWriter requestLogWriter) : base(new PayrollCategorySuperannuationRepositoryQueryHelperEx(requestLogWriter), requestLogWriter)
        {
        }
    }

    internal partial class PayrollCategorySuperannuationRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategorySuperannuation, PayrollCategorySuperannuationDto>
    {
        /// <summary>
        /// Keyed by category record id; overwritten on every GetEntities call and read by
        /// MapEntity, so they must be loaded first.
        /// </summary>
        private Dictionary<int, List<PayrollCategoryLink>> _exemptions;
        private Dictionary<int, AccountLink> _accountLinks;
        /// <summary>
        /// Distinct aliases are needed because PayrollCategory is joined twice in the same query.
        /// </summary>
        private const string AliasPayrollCategory = "alias_payrollcategory";
        private const string AliasPayrollCategory2 = "alias_payrollcategory2";

        public PayrollCategorySuperannuationRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IPredicate PayrollCategoryFilter()
        {
            // Matches rows whose Type is any of the three superannuation variants, so this one
            // repository returns all of them.
            return InPredicateProducers.In(PayrollCategoryFields.Type,
                PayrollCategoryType.Superannuation,
                PayrollCategoryType.SuperannuationAsRetainment,
                PayrollCategoryType.SuperannuationAsVoluntary);
        }

        protected override IEnumerable<PayrollCategorySuperannuation> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var api = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = api.GetAccountLinks();
                // Turns (category id, link) pairs into lists per id, e.g. (3, A), (3, B) becomes
                // {3: [A, B]}.
                _exemptions = api.GetExemptionLinks(filterPredicate)
                    .GroupBy(x => x.Item1)
                    .ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());
            }
            // The lookups are in place before the base fetch, which MapEntity needs.
            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override void MapEntity(PayrollCategorySuperannuation entity, PayrollCategorySuperannuationDto x)
        {
            // Decoded from both the stored basis value and the category Type, not from the basis
            // value alone.
            entity.ContributionType = PayrollCategoryExtensions.FromContributionBasis(x.ContributionBasis, x.Type);
            // A null account id becomes key 0; any id missing from _accountLinks makes the indexer
            // throw KeyNotFoundException.
            entity.ExpenseAccount = _accountLinks[x.ExpenseAccountId.GetValueOrDefault()];
            entity.PayableAccount = _accountLinks[x.AccountId.GetValueOrDefault()];
            entity.PrintOnPayAdvice = x.PrintOnPayAdvice;
            entity.CalculationBasis = BuildCalculationBasis(x);
            // The exclusion is set on the entity itself rather than inside the calculation basis
            // object.
            entity.Exclusion = x.CalculationBasisExclusion;
            entity.Limit = BuildLimit(x);
            entity.Threshold = x.Threshold;
            // Categories without exemption rows get null rather than an empty list.
            entity.Exemptions = _exemptions.ContainsKey(x.RecordId) ? _exemptions[x.RecordId] : null;
        }

        /// <summary>
        /// CategoryBalance copies the percentage and builds a link to the referenced category,
        /// while FixedDollars copies the amount and converts the period. For example, FixedDollars
        /// with amount 50 gives FixedDollarsOf 50 and leaves PercentageOf and PayrollCategory
        /// unset.
        /// </summary>
        private static PayrollCategorySuperannuationCalculationBasis BuildCalculationBasis(PayrollCategorySuperannuationDto x)
        {
            var calcBasis = new PayrollCategorySuperannuationCalculationBasis
            {
                Type = x.CalculationBasis.FromSuperannuationCalculationBasis()
            };

            if (calcBasis.Type == PayrollCategorySuperannuationCalculationBasisType.CategoryBalance)
            {
                calcBasis.PercentageOf = x.CalculationBasisPercentage;
                calcBasis.PayrollCategory = new PayrollCategoryLink
                {
                    UID = x.CalculationBasisPayrollCategoryUID,
                    Name = x.CalculationBasisPayrollCategoryDescription,
                    Type = x.CalculationBasisPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (calcBasis.Type == PayrollCategorySuperannuationCalculationBasisType.FixedDollars)
            {
                calcBasis.FixedDollarsOf = x.CalculationBasisAmount;
                calcBasis.AccrualPeriod = x.CalculationBasisPeriod.FromSuperannuationCalculationBasisPeriod();
            }

            return calcBasis;
        }

        /// <summary>
        /// Reads the Limit columns the same way: only CategoryBalance and FixedDollars fill extra
        /// members, so any other limit type yields just Type.
        /// </summary>
        private static PayrollCategorySuperannuationLimit BuildLimit(PayrollCategorySuperannuationDto x)
        {
            var limit = new PayrollCategorySuperannuationLimit
            {
                Type = x.LimitType.ToSuperannuationLimit()
            };

            if (limit.Type == PayrollCategorySuperannuationLimitType.CategoryBalance)
            {
                limit.PercentageOf = x.LimitPercentage;
                limit.PayrollCategory = new PayrollCategoryLink
                {
                    UID = x.LimitPayrollCategoryUID,
                    Name = x.LimitPayrollCategoryDescription,
                    Type = x.LimitPayrollCategoryType.GetPayrollCategoryType()
                };
            }

            if (limit.Type == PayrollCategorySuperannuationLimitType.FixedDollars)
            {
                limit.FixedDollarsOf = x.LimitAmount;
                limit.AccrualPeriod = x.LimitPeriod.FromLimitBasisPeriod();
            }

            return limit;
        }

        /// <summary>
        /// Builds the projection from the base expression together with
        /// PayrollCategoriesExpression(), giving one DTO per row.
        /// </summary>
        protected override Expression<Func<PayrollCategorySuperannuationDto>> CombinedExpression()
        {
            var combiner = new Combiner<PayrollCategorySuperannuationDto>(
                base.CombinedExpression(),
                PayrollCategoriesExpression()
            );
            return combiner.CombinedExpression;
        }

        protected override IJoinOperand CombinedExpressionRelatedJoins(QueryFactory factory, IJoinOperand currentJoinOperand)
        {
            // Left joins keep rows whose basis or limit category id has no match; the aliased
            // columns are then null.
            return currentJoinOperand
                .LeftJoin(
                factory.PayrollCategory.As(AliasPayrollCategory).On(PayrollCategoryFields.CalculationBasisPayrollCategoryId ==
                    PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory)))
                .LeftJoin(
                    factory.PayrollCategory.As(AliasPayrollCategory2).On(PayrollCategoryFields.LimitPayrollCategoryId ==
                                                                         PayrollCategoryFields.RecordId.SetObjectAlias(AliasPayrollCategory2)));
        }
    }
}
