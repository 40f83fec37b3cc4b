/*
 * Supplies monthly transaction-coding summaries keyed by year and month, computed from the
 * bank-feed transaction Date column. Year and Month are SQL DATEPART expressions. The static
 * constructor maps the OData Year and Month properties to those expressions, so filters and sorts
 * on them become SQL. GetEntities fetches the query built by
 * GetTotalUncodedAutoCodedByYearMonthQuery and records the total count when paging is applied
 * inside the query.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using static VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.BankFeedTransactionFields;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class TransactionCodingSummaryQueryHelperEx : QueryHelperEx<TransactionCodingSummaryMonth>
    {
        /// <summary>
        /// Computed in SQL rather than read from a column; for example, a transaction dated in
        /// March gives Month 3.
        /// </summary>
        private static readonly DbFunctionCall YearField = new DbFunctionCall("DATEPART(year, {0})", Date);
        private static readonly DbFunctionCall MonthField = new DbFunctionCall("DATEPART(month, {0})", Date);

        /// <summary>
        /// Puts the newest month first: Year descending, then Month descending within a year.
        /// </summary>
        private static readonly ISortClause[] DefaultSortByYearThenMonthDesc =
        {
            new SortClause(new EntityField2("Year", YearField), null, SortOperator.Descending),
            new SortClause(new EntityField2("Month", MonthField), null, SortOperator.Descending)
        };

        public TransactionCodingSummaryQueryHelperEx(IApiRequestLogWriter requestLogWriter) :
            base(requestLogWriter)
        {
            
        }
        static TransactionCodingSummaryQueryHelperEx()
        {
            // Both entries reuse the DATEPART expressions, so an OData filter or sort on Year or
            // Month runs on the computed values.
            PropertyMapCache[GetFullODataPropertyPathName<TransactionCodingSummaryMonth>(i => i.Year)] =
                new PropertyMapEntry(new EntityField2("Year", YearField));
            PropertyMapCache[GetFullODataPropertyPathName<TransactionCodingSummaryMonth>(i => i.Month)] =
                new PropertyMapEntry(new EntityField2("Month", MonthField));
        }

        protected override IEnumerable<TransactionCodingSummaryMonth> GetEntities(ApiCompanyFile apiCompanyFile,
            IPredicate filterPredicate)
        {
            var query = GetTotalUncodedAutoCodedByYearMonthQuery();
                
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                var entities = adapter.FetchQuery(query);
                // Runs while the adapter is still open, because the count is read from it.
                SetCountIfPagingAppliedDirectly(adapter);
                return entities;
            }
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            // Summary months have no Guid key, so no single-entity predicate is supplied.
            return null;
        }
    }
}
