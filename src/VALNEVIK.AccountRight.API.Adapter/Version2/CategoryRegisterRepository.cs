/*
 * Computes monthly activity per account and category by summing journal line amounts in a single
 * grouped SQL query. The query runs against the company file through an ApiAdapter. Each result
 * row is mapped by position into a CategoryRegister, and the list is ordered by year then month
 * and materialised before being returned as IQueryable. The single-item Get overloads return null.
 */
using System;
using System.Linq;
using System.Web.Http.OData.Query;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class CategoryRegisterRepository : IReadableRepository<IApiCompanyFile, CategoryRegister, string>
    {
        public CategoryRegisterRepository(IApiRequestLogWriter requestLogWriter) { }

        public IQueryable<CategoryRegister> GetRange(IApiCompanyFile context, ODataQueryOptions options = null)
        {
            // Journal lines are inner-joined through account, journal transaction and business
            // event to category, so only lines that reach a category are counted. Results are
            // grouped per account, category, and calendar year and month of DateOccurred. The
            // DATEPART expressions are repeated in GroupBy because SQL Server cannot group by a
            // select alias.
            var qf = new QueryFactory();

            // Both sums build a key of AcctType + IsCredit*10 + Is13Period*100 and choose the
            // amount's sign from it. For example, AcctType 2 credited in a normal period gives
            // 2+10+0 = 12 and adds the amount, while the debit gives 2 and subtracts it. With
            // Is13Period set, the same lines give 112 and 102. Activity only matches keys below
            // 100 and EndOfYearActivity only keys above 100, so each line lands in at most one
            // column; unlisted keys add 0.
            var query = qf.Create()
                .From(
                    qf.JournalLine.
                        InnerJoin(qf.Account)
                        .On(JournalLineFields.AccountRecordId == AccountFields.RecordId)
                        .InnerJoin(qf.JournalTransaction)
                        .On(JournalLineFields.JournalTransactionRecordId == JournalTransactionFields.RecordId)
                        .InnerJoin(qf.BusinessEvent)
                        .On(JournalTransactionFields.BusinessEventId == BusinessEventFields.RecordId)
                        .InnerJoin(qf.Category)
                        .On(BusinessEventFields.CategoryId == CategoryFields.RecordId))
                .Select(AccountFields.Uid.As("AccountUid"),
                    AccountFields.AcctType, 
                    AccountFields.Identifier, 
                    AccountFields.AccountName,
                    CategoryFields.Uid.As("CategoryUid"), 
                    CategoryFields.CategoryNumber, 
                    CategoryFields.CategoryName,
                    new DbFunctionCall("DATEPART(year, {0})", JournalTransactionFields.DateOccurred)
                        .As("ActivityYear"),
                    new DbFunctionCall("DATEPART(month, {0})", JournalTransactionFields.DateOccurred)
                        .As("ActivityMonth"),

                    new DbFunctionCall(@"SUM(CASE {0} +" +
                                        @"	CAST({1} as smallint) * 10 + CAST({2} as smallint) * 100 " +
                                        @"	WHEN 1 THEN {3}" +
                                        @"					WHEN 2 THEN -1 * {3}" +
                                        @"			WHEN 3 THEN -1 * {3}" +
                                        @"			WHEN 4 THEN -1 * {3}" +
                                        @"			WHEN 5 THEN {3}" +
                                        @"					WHEN 6 THEN {3}" +
                                        @"					WHEN 8 THEN -1 * {3}" +
                                        @"			WHEN 9 THEN {3}" +
                                        @"					WHEN 11 THEN -1 * {3}" +
                                        @"			WHEN 12 THEN {3}" +
                                        @"				WHEN 13 THEN {3}" +
                                        @"				WHEN 14 THEN {3}" +
                                        @"				WHEN 15 THEN -1 * {3}" +
                                        @"			WHEN 16 THEN -1 * {3}" +
                                        @"			WHEN 18 THEN {3}" +
                                        @"				WHEN 19 THEN -1 * {3}" +
                                        @"			ELSE 0" +
                                        @"						END)",
                        AccountFields.AcctType,
                        JournalLineFields.IsCredit,
                        JournalTransactionFields.Is13Period,
                        JournalLineFields.Amount)
                        .As("Activity"),

                    new DbFunctionCall(@"SUM(CASE {0} +" +
                                       @"	CAST({1} as smallint) * 10 + CAST({2} as smallint) * 100 " +
                                       @"	WHEN 101 THEN {3}" +
                                       @"				WHEN 102 THEN -1 * {3}" +
                                       @"			WHEN 103 THEN -1 * {3}" +
                                       @"			WHEN 104 THEN -1 * {3}" +
                                       @"			WHEN 105 THEN {3}" +
                                       @"				WHEN 106 THEN {3}" +
                                       @"				WHEN 108 THEN -1 * {3}" +
                                       @"			WHEN 109 THEN {3}" +
                                       @"				WHEN 111 THEN -1 * {3}" +
                                       @"			WHEN 112 THEN {3}" +
                                       @"				WHEN 113 THEN {3}" +
                                       @"				WHEN 114 THEN {3}" +
                                       @"				WHEN 115 THEN -1 * {3}" +
                                       @"			WHEN 116 THEN -1 * {3}" +
                                       @"			WHEN 118 THEN {3}" +
                                       @"				WHEN 119 THEN -1 * {3}" +
                                       @"			ELSE 0" +
                                       @"						END)",
                        AccountFields.AcctType,
                        JournalLineFields.IsCredit,
                        JournalTransactionFields.Is13Period,
                        JournalLineFields.Amount)
                        .As("EndOfYearActivity"),

                    new DbFunctionCall("MAX({0})", JournalLineFields.ChangeCtr).As("RowVersion"))
                .GroupBy(AccountFields.Uid, AccountFields.AcctType, AccountFields.Identifier, AccountFields.AccountName,
                    CategoryFields.Uid, CategoryFields.CategoryNumber, CategoryFields.CategoryName,
                    new DbFunctionCall("DATEPART(year, {0})", JournalTransactionFields.DateOccurred),
                    new DbFunctionCall("DATEPART(month, {0})", JournalTransactionFields.DateOccurred));

            return context.ExecuteOperation(@file =>
            {
                // The rows are fetched and copied with ToList while the adapter is still open, and
                // the returned IQueryable then runs over that in-memory list.
                using (var adapter = new ApiAdapter(file))
                {
                    // Rows are read by position in Select order: 0 account UID, 2 identifier, 3
                    // name, 4 category UID, 5 number, 6 name, 7 and 8 year and month, 9 Activity,
                    // 10 EndOfYearActivity, 11 highest ChangeCtr. Index 1, AcctType, is not
                    // mapped. Reordering the Select breaks these casts.
                    return
                        query.FetchQuery(adapter)
                            .Select(entry => new CategoryRegister()
                            {
                                Account = new AccountLink()
                                {
                                    UID = (Guid) entry[0],
                                    DisplayID = (string) entry[2],
                                    Name = (string) entry[3]
                                },
                                Category = new CategoryLink()
                                {
                                    UID = (Guid) entry[4],
                                    Name = (string) entry[6],
                                    DisplayID = (string) entry[5]
                                },
                                Year = (int) entry[7],
                                Month = (int) entry[8],
                                Activity = (decimal) entry[9],
                                YearEndActivity = (decimal) entry[10],
                                RowVersion = ((byte[])entry[11]).ToLong()
                            })
                            .OrderBy(a => a.Year).ThenBy(a => a.Month)
                            .ToList()
                            .AsQueryable();
                }
            });
        }

        /// <summary>
        /// Neither single-item overload looks anything up; both return null for any id.
        /// </summary>
        public CategoryRegister Get(IApiCompanyFile context, string id)
        {
            return null;
        }

        public CategoryRegister Get(IApiCompanyFile context, string id, ODataQueryOptions options)
        {
            return null;
        }
    }
}
