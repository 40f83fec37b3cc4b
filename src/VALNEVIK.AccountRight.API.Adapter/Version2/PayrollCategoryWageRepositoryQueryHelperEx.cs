/*
 * Reads wage payroll categories by limiting the base query to the Wage category type. GetEntities
 * opens a short-lived ApiAdapter and caches account links and exemption links grouped by category
 * record before the base class runs the query. The projection combines the base expression with
 * the category columns, so the DTO carries wage fields. MapEntity then builds each API entity from
 * the DTO and the cached maps. PayrollCategoryDto defines the columns shared by all category DTOs.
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
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using PayrollCategoryType = VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType;
using STPCategory = VALNEVIK.Huxley.API.Enums.STPCategory;
#pragma warning disable 1591

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class PayrollCategoryWageRepositoryQueryHelperEx : PayrollCategoryRepositoryQueryHelperBaseEx<PayrollCategoryWage, PayrollCategoryWageDto>
    {
        private Dictionary<int, AccountLink> _accountLinks;
        private Dictionary<int, List<PayrollCategoryLink>> _exemptions;
        public PayrollCategoryWageRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        protected override IPredicate PayrollCategoryFilter()
        {
            return PayrollCategoryFields.Type == PayrollCategoryType.Wage;
        }

        protected override IEnumerable<PayrollCategoryWage> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            using (var apiAdapter = new ApiAdapter(apiCompanyFile))
            {
                _accountLinks = AdapterLinkHelpers.GetAccountLinks(apiAdapter);
                // The exemption query takes the same filter, and its pairs are grouped by category
                // record. For example, pairs (5,A), (5,B) and (7,C) give 5 → [A,B] and 7 → [C].
                _exemptions = apiAdapter.GetExemptionLinks(filterPredicate).GroupBy(x => x.Item1).ToDictionary(t => t.Key, t => t.Select(x => x.Item2).ToList());
            }

            return base.GetEntities(apiCompanyFile, filterPredicate);
        }

        protected override Expression<Func<PayrollCategoryWageDto>> CombinedExpression()
        {
            // Merges the base projection with PayrollCategoriesExpression into one expression that
            // fills a PayrollCategoryWageDto.
            var combiner = new Combiner<PayrollCategoryWageDto>(base.CombinedExpression(), PayrollCategoriesExpression());

            return combiner.CombinedExpression;
        }

        protected override void MapEntity(PayrollCategoryWage entity, PayrollCategoryWageDto x)
        {
            entity.WageType = x.GetWageType();
            // As with tax categories, a null AccountId is looked up as key 0, and a missing key
            // throws.
            entity.OverriddenWagesExpenseAccount = _accountLinks[x.AccountId.GetValueOrDefault()];

            // Non-hourly wages get no HourlyDetails. For hourly wages only the rate that matches
            // PayRate is filled and the other is null. For example, FixedRate with a rate of 25
            // gives PayRate Fixed, FixedHourlyRate 25 and RegularRateMultiplier null.
            entity.HourlyDetails = entity.WageType != PayrollCategoryWageType.Hourly ? null : new HourlyDetails
                                                                                     {
                                                                                         PayRate = x.PayRate == HourlyWagesPayRate.FixedRate ? HourlyDetailsPayRate.Fixed : HourlyDetailsPayRate.Regular,
                                                                                         RegularRateMultiplier = x.PayRate == HourlyWagesPayRate.RegularRate ? x.RegularRateMultiplier : (decimal?)null,
                                                                                         FixedHourlyRate = x.PayRate == HourlyWagesPayRate.FixedRate ? x.FixedHourlyPayRate : (decimal?)null,
                                                                                         AutomaticallyAdjustBaseAmounts = x.AutoAdjustBase,
                                                                                     };

            // Categories with no exemption links get null rather than an empty list.
            entity.Exemptions = _exemptions.ContainsKey(x.RecordId) ? _exemptions[x.RecordId] : null;
        }
    }

    /// <summary>
    /// Column set shared by the payroll category DTOs, which derived DTOs such as the wage one
    /// extend.
    /// </summary>
    public class PayrollCategoryDto
    {
        public int RecordId { get; set; }

        public byte[] ChangeCtr { get; set; }

        public Guid UID { get; set; }

        public int? AccountId { get; set; }

        public PayrollCategoryType Type { get; set; }

        public string Description { get; set; }

        public STPCategory? StpCategory { get; set; }
    }
}
