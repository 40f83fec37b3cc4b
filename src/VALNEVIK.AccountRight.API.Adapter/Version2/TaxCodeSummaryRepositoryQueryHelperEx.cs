/*
 * Builds a one-element TaxCodeSummary list for a GST report request. GetEntities loads the request
 * URI into the parameter extractor and validates it against the company file. It then asks the
 * presentation GST service for cash or accrual summary rows over the date range, with or without
 * year-end adjustments. Rows are grouped by tax code UID and rate, each value is rounded to cents,
 * and the values are summed into breakdown lines. Surrogate key lookup throws, and single-entity
 * requests get a null predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaxCategory = System.Collections.Generic.IEnumerable<VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax.IRptGSTSummary>;
using LinkedListTaxCategory = System.Collections.Generic.List<VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax.IRptGSTSummary>;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.ORMSupportClasses;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.GstSalesTax;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class TaxCodeSummaryRepositoryQueryHelperEx : QueryHelperEx<TaxCodeSummary>
    {
        private readonly IQueryParameterExtractor _queryParamExtractor;
        private readonly IQueryParameterValidationManager _queryParameterValidationManager;

        /// <summary>
        /// Parameter names exposed for other code. This class reads its values through the
        /// extractor instead.
        /// </summary>
        public const string StartDate = "StartDate";
        public const string EndDate = "EndDate";
        public const string ReportingBasis = "ReportingBasis";
        public const string YearEndAdjust = "YearEndAdjust";

        public TaxCodeSummaryRepositoryQueryHelperEx(
            IApiRequestLogWriter requestLogWriter,
            IQueryParameterExtractor queryParamExtractor,
            IQueryParameterValidationManager queryParameterValidationManager)
            : base(requestLogWriter)
        {
            _queryParamExtractor = queryParamExtractor;
            _queryParameterValidationManager = queryParameterValidationManager;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerable<TaxCodeSummary> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // Starts empty, so a reporting basis other than Accrual or Cash produces a summary
            // with no breakdown lines instead of a null sequence.
            IEnumerable<IRptGSTSummary> taxCodeSummaries = new LinkedListTaxCategory();

            // The extractor is pointed at the request URI before Validate and before any of its
            // getters below are called.
            _queryParamExtractor.SetUri(ApiRequestContext.OriginalRequestUri);
            // With QueryParameterValidationManager, any failure throws a ValidationException here,
            // so no service call is made for invalid parameters.
            _queryParameterValidationManager.Validate(ApiRequestContext.OriginalRequestUri, apiCompanyFile);

            var startDate = _queryParamExtractor.GetStartDate();
            var endDate = _queryParamExtractor.GetEndDate();

            var service = apiCompanyFile.CreateService<IPresentationGstReportService>();
            var period13Option = _queryParamExtractor.GetYearEndAdjust() ? Period13Options.IncludeAdjust : Period13Options.IgnoreAdjust;

            switch (_queryParamExtractor.GetReportingBasis())
            {
                // Fully qualified because the ReportingBasis string constant in this class hides
                // the enum name inside it.
                case VALNEVIK.AccountRight.API.Version2.Contracts.ReportingBasis.Accrual:
                    taxCodeSummaries = service.GetGstSummaryAccrual(startDate, endDate, period13Option);
                    break;
                case VALNEVIK.AccountRight.API.Version2.Contracts.ReportingBasis.Cash:
                    taxCodeSummaries = service.GetGstSummaryCash(startDate, endDate, period13Option);
                    break;
            }

            // Grouping uses UID and rate together, so one tax code whose rows carry two rates
            // yields two breakdown lines with the same UID. Each row is rounded before summing.
            // For example, sale values 100.005 and 50.004 round to 100.01 and 50.00, giving
            // 150.01. TaxRate and Code come from the group's first row.
            var groupedTaxCodes = taxCodeSummaries.GroupBy(taxCodeSummary => new
            {
                taxCodeSummary.TaxCodeUID,
                taxCodeSummary.Rate
            }).Select(taxCodeSummaryTable => new
            {
                taxCodeSummaryTable.Key.TaxCodeUID,
                SalesTotal = taxCodeSummaryTable.Sum(y => RoundDecimal(y.SaleValue)),
                PurchaseTotal = taxCodeSummaryTable.Sum(y => RoundDecimal(y.PurchaseValue)),
                TaxCollected = taxCodeSummaryTable.Sum(y => RoundDecimal(y.TaxCollected)),
                TaxPaid = taxCodeSummaryTable.Sum(y => RoundDecimal(y.TaxPaid)),
                TaxRate = taxCodeSummaryTable.First().Rate,
                Code = taxCodeSummaryTable.First().TaxCode
            });

            // groupedTaxCodes is deferred and is only enumerated by ToList inside this
            // initializer. A row whose TaxCodeUID is null makes .Value throw at that point.
            var result = new List<TaxCodeSummary>
            {
                new TaxCodeSummary
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    ReportingBasis = _queryParamExtractor.GetReportingBasis(),
                    YearEndAdjust = _queryParamExtractor.GetYearEndAdjust(),
                    TaxCodeBreakdown = groupedTaxCodes.Select(x => new TaxCodeBreakdown
                        {
                            PurchasesTotal = x.PurchaseTotal,
                            SalesTotal = x.SalesTotal,
                            TaxCollected = x.TaxCollected,
                            TaxPaid = x.TaxPaid,
                            TaxRate = x.TaxRate,
                            TaxCode = new TaxCodeLink() {UID = x.TaxCodeUID.Value,Code = x.Code}
                        }).ToList()
                }
            };
            return result;
        }

        /// <summary>
        /// A null value counts as zero. Halves round away from zero, so 2.345 becomes 2.35 and
        /// -2.345 becomes -2.35, where the default banker's rounding would give 2.34.
        /// </summary>
        private static decimal RoundDecimal(decimal? x)
        {
            return Math.Round(x.GetValueOrDefault(), 2, MidpointRounding.AwayFromZero);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return null;
        }
    }
}
