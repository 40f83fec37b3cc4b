/*
 * Produces a one-item payroll category summary for a start and end date taken from the original
 * request URI. GetEntities points the extractor at that URI, has the validation manager check it
 * against the company file, and reads both dates. It then asks the presentation payroll service
 * for the category summary report over those dates and maps each report row to a breakdown with
 * amount, hours and a category link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Helpers;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation.QueryParameterValidators;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Payroll;
using VALNEVIK.Huxley.Presentation.API.Reporting;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class PayrollCategorySummaryRepositoryQueryHelperEx : QueryHelperEx<PayrollCategorySummary>
    {
        private readonly IQueryParameterExtractor _queryParameterExtractor;
        private readonly IQueryParameterValidationManager _queryParameterValidationManager;

        public PayrollCategorySummaryRepositoryQueryHelperEx(IApiRequestLogWriter requestLogWriter, 
            IQueryParameterExtractor queryParameterExtractor,
            IQueryParameterValidationManager queryParameterValidationManager) : base(requestLogWriter)
        {
            _queryParameterExtractor = queryParameterExtractor;
            _queryParameterValidationManager = queryParameterValidationManager;
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerable<PayrollCategorySummary> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            // The extractor is given the request URI before validation runs and before either date
            // getter is called.
            _queryParameterExtractor.SetUri(ApiRequestContext.OriginalRequestUri);
            // Validation runs before any date is read and before the payroll service is created.
            _queryParameterValidationManager.Validate(ApiRequestContext.OriginalRequestUri, apiCompanyFile);

            var startDate = _queryParameterExtractor.GetStartDate();
            var endDate = _queryParameterExtractor.GetEndDate();

            // ReportingPeriod.ThisPayrollYear is passed whatever dates were requested. Only the
            // Period1 amount and hours of each returned row are used below.
            IEnumerable<IRptRegisterDetail> payrollCategorySummaryReport = apiCompanyFile.CreateService<IPresentationPayrollService>().GetPayrollCategorySummary(startDate, endDate, ReportingPeriod.ThisPayrollYear);

            var entities = new List<PayrollCategorySummary>
            {
                new PayrollCategorySummary
                {
                    // The category type goes from a number to an enum through its text. For
                    // example, CategoryTypeId 3 becomes the invariant-culture string "3", which
                    // Enum.Parse reads as value 3 of the contract PayrollCategoryType. That value
                    // is then cast to the entity PayrollCategoryType before GetPayrollCategoryType
                    // is applied.
                    StartDate = startDate,
                    EndDate = endDate,
                    PayrollCategoryBreakdown = payrollCategorySummaryReport.Select(x =>
                        new PayrollCategoryBreakdown
                        {
                            Amount = x.Period1Amount,
                            Hours = x.Period1Hours,
                            PayrollCategory = new PayrollCategoryLink
                            {
                                Type = ((VALNEVIK.Huxley.API.Entities.PayrollAU.PayrollCategoryType) Enum.Parse(typeof(VALNEVIK.AccountRight.API.Version2.Contracts.PayrollCategoryType), x.PayrollCategory.CategoryTypeId.ToString(CultureInfo.InvariantCulture))).GetPayrollCategoryType(),
                                Name = x.PayrollCategory.CategoryDescription,
                                UID = x.PayrollCategory.UID.Value
                            }
                        }).ToList()
                }
            };
            // Exactly one summary is always returned. If the report yields no rows, its breakdown
            // list is empty.
            return entities;
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return null;
        }
    }
}
