using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class TransactionCodingSummaryQueryHelperEx
    {
        /// <summary>A bank feed transaction not yet coded: still new (not matched to a transaction nor discarded).</summary>
        private static readonly DbFunctionCall Uncoded = new DbFunctionCall(
            "SUM(CASE WHEN {0} = " + (int)FeedTransactionStatus.New + " THEN 1 ELSE 0 END)", BankFeedTransactionFields.Status);

        /// <summary>A bank feed transaction that auto approval coded (matched): it has a matching type.</summary>
        private static readonly DbFunctionCall AutoCoded = new DbFunctionCall(
            "SUM(CASE WHEN ISNULL({0}, 0) > 0 THEN 1 ELSE 0 END)", BankFeedTransactionFields.MatchingType);

        /// <summary>
        /// Months of the summary are built by grouping, so there is no single record a surrogate
        /// key could select.
        /// </summary>
        [ExcludeFromCoverage("Forced to implement: a month of the summary has no record to write")]
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The bank feed transactions' uncoded and auto coded counts by year and month that pass the OData filter, paged
        /// by the OData query when it can be (latest month first).
        /// </summary>
        private DynamicQuery<TransactionCodingSummaryMonth> GetTotalUncodedAutoCodedByYearMonthQuery()
        {
            // The default sort puts the latest year and month first when the OData query gives no
            // order.
            return ApplyODataPaging(TotalsByYearMonth(), DefaultSortByYearThenMonthDesc);
        }

        /// <summary>When the OData paging went into the query, the count of the months before paging.</summary>
        private void SetCountIfPagingAppliedDirectly(ApiAdapter adapter)
        {
            // Counting is needed only when paging went into SQL, because then the fetched rows are
            // one page. The unpaged grouping gives one row per month, so its row count is the
            // total.
            if (Options?.PagingAppliedDirectly == true)
            {
                CalculateInlineCountBeforePaging(adapter.FetchQuery(TotalsByYearMonth()).Count());
            }
        }

        private DynamicQuery<TransactionCodingSummaryMonth> TotalsByYearMonth()
        {
            var factory = new QueryFactory();
            // Named fields are used both in the projection and in GroupBy, so the selected Year
            // and Month are the grouped ones.
            var year = new EntityField2("Year", YearField);
            var month = new EntityField2("Month", MonthField);
            var query = factory.Create()
                .From(factory.BankFeedTransaction)
                .Select(() => new TransactionCodingSummaryMonth
                {
                    Year = year.ToValue<int>(),
                    Month = month.ToValue<int>(),
                    TotalUncoded = new EntityField2("TotalUncoded", Uncoded).ToValue<int>(),
                    TotalAutoCoded = new EntityField2("TotalAutoCoded", AutoCoded).ToValue<int>()
                })
                .GroupBy(year, month);
            // Both the paged query and the count query come from here, so they share the same
            // OData filter.
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
