/*
 * Tests that read version 2 register-style and journal data from a `CompanyFileFixture` built with
 * `version: 2`, optionally after a callback has added rows to its JSON tables. Rows are linked by
 * record ids: journal lines point at account records, and feed transactions point at feed
 * accounts. Each test checks that the repository resolves those ids into links that carry display
 * ids. `AddJournal` is shared by three tests, so the category register, the journal history and
 * the single journal transaction all read the same posted journal.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Domain;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Each test disposes its fixture in a `using` block, so rows added by one test never reach
    /// another.
    /// </summary>
    public class RegisterRepositoryTests
    {
        [Fact]
        public void ReadsAccountRegistersAndAccountingProperties()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // `Single` also checks that the sample file holds exactly one register for the
                // 4-4100 account.
                var register = file.Readable<AccountRegister>().GetRange(file.CompanyFile).Single(r => r.Account.DisplayID == "4-4100");
                Assert.Equal(1200, register.Activity);
                Assert.Equal(2026, register.Year);
                // The financial year read from the accounting properties is one later than the
                // register's `Year`, so the two values come from different fields and are not the
                // same number.
                Assert.Equal(2027, file.Readable<AccountingProperties>().GetRange(file.CompanyFile).Single().CurrentFinancialYear);
            }
        }

        /// <summary>A posted general journal of the Administration category: 100 to Office Supplies from the Cheque Account.</summary>
        private static void AddJournal(JObject data)
        {
            // The business event with record id 1 is the source that the journal transaction below
            // points to through `BusinessEventId: 1`, and its `CategoryId` of 2 is what lets the
            // category register find the journal.
            data["BusinessEvent"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000001', Type: 2, Description: 'GJ000001', DateOccurred: '2026-08-03', CategoryId: 2}]");
            data["JournalTransaction"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000002', JournalType: 0, DateOccurred: '2026-08-03', DatePosted: '2026-08-03', Description: 'Stationery', BusinessEventId: 1, AuditOperationType: 1}]");
            // The two lines balance: a debit of 100 to account record 10 and a credit of 100 to
            // account record 2. The journal transaction test shows that these records display as
            // 6-6100 and 1-1100.
            data["JournalLine"] = JArray.Parse("[{RecordId: 1, JournalTransactionRecordId: 1, AccountRecordId: 10, Amount: 100, IsCredit: false}, {RecordId: 2, JournalTransactionRecordId: 1, AccountRecordId: 2, Amount: 100, IsCredit: true}]");
        }

        [Fact]
        public void ReadsCategoryRegistersFromTheJournalsOfACategory()
        {
            using (var file = new CompanyFileFixture(AddJournal, version: 2))
            {
                // Only the debit side appears for 6-6100, so the register's activity is the single
                // 100 line and not the balanced total of the journal.
                var register = file.Readable<CategoryRegister>().GetRange(file.CompanyFile).Single(r => r.Account.DisplayID == "6-6100");
                Assert.Equal("ADMIN", register.Category.DisplayID);
                Assert.Equal(100, register.Activity);
                // The month is the month of the journal's occurrence date, which is month 8.
                Assert.Equal(8, register.Month);
            }
        }

        [Fact]
        public void ReadsTheProfitAndLossDistributionWithItsEquityAccounts()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                var accounts = (JArray)data["Account"];
                // Record 28 is added because the allocation below names it as the retained
                // earnings account, and it has to resolve to the display id 3-3900.
                accounts.Add(JObject.Parse("{RecordId: 28, Uid: '0a1b2c3d-0000-4000-8000-0000000000e3', AcctType: 3, AccountNumber: 3900, AccountName: 'Retained Earnings', ParentPtr: 25, Identifier: '3-3900'}"));
                data["ProfitSplit"] = JArray.Parse("[{RecordId: 1, CompanyType: 1, FiscalYear: 2027}]");
                // The ids point at account records: 27 resolves to 3-8000 and 28 to the added
                // 3-3900. The `LineNumber` of 1 makes this the only allocation that `Single`
                // expects.
                data["ProfitSplitAllocation"] = JArray.Parse("[{RecordId: 1, ProfitSplitId: 1, PartnerAccountId: 25, CurrentEarningsAccountId: 27, RetainedEarningsAccountId: 28, AllocationType: 1, AllocationValue: 100, LineNumber: 1}]");
            }, version: 2))
            {
                var allocation = file.Readable<ProfitLossDistribution>().GetRange(file.CompanyFile).Single().ProfitLossDistributionAccounts.Single();
                Assert.Equal("3-8000", allocation.CurrentEarningsAccount.DisplayID);
                Assert.Equal("3-3900", allocation.RetainedEarningsAccount.DisplayID);
                Assert.Equal(100, allocation.Value);
            }
        }

        [Fact]
        public void ReadsJobRegistersWithTheirJobAndAccount()
        {
            // Account record 8 resolves to 4-4100 and job record 1 to the sample job numbered
            // J100.
            using (var file = new CompanyFileFixture(data => data["JobRegister"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000011', JobId: 1, AccountId: 8, Year: 2027, Month: 8, Income: 500, Cost: 0, Expense: 120}]"), version: 2))
            {
                var register = file.Readable<JobRegister>().GetRange(file.CompanyFile).Single();
                Assert.Equal("J100", register.Job.Number);
                Assert.Equal("4-4100", register.Account.DisplayID);
                // Activity is the sum of the row's amounts: 500 income + 0 cost + 120 expense =
                // 620.
                Assert.Equal(620, register.Activity);
            }
        }

        [Fact]
        public void ReadsBankAccountsWithoutShowingTheirNumbers()
        {
            using (var file = new CompanyFileFixture(data => data["BankFeedAccount"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000021', AccountId: 2, BankAccountName: 'Cheque', BankAccountNumber: '12345678', BankNumber: '062-000', BankAccountType: 1, FinancialInstitutionName: 'Commonwealth Bank', RegistrationStatus: 1}]"), version: 2))
            {
                var account = file.Readable<BankingAccount>().GetRange(file.CompanyFile).Single();
                Assert.Equal("1-1100", account.Account.DisplayID);
                Assert.Equal("Commonwealth Bank", account.FinancialInstitution);
                // The raw number given in the row must not appear anywhere in the returned string,
                // whether that string is masked or empty.
                Assert.DoesNotContain("12345678", account.BankAccountNumber);
            }
        }

        [Fact]
        public void ReadsBankStatementLinesOfTheFeedAccounts()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                // The feed account needs only its link to account record 2, which resolves to
                // 1-1100, for the statement line to find its account.
                data["BankFeedAccount"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000021', AccountId: 2, BankAccountType: 1, RegistrationStatus: 1}]");
                data["BankFeedTransaction"] = JArray.Parse("[{RecordId: 1, Uid: '0a1b2c3d-0000-4000-8000-000000000031', BankFeedAccountId: 1, Amount: 45.5, IsCredit: false, Date: '2026-08-05', StatementDate: '2026-08-06', Description: 'Coffee beans', Reference: 'REF1', Status: 1}]");
            }, version: 2))
            {
                // A statement line takes its account from its feed account, through
                // `BankFeedAccountId`.
                var line = file.Readable<Statement>().GetRange(file.CompanyFile).Single();
                Assert.Equal("1-1100", line.Account.DisplayID);
                Assert.Equal(45.5m, line.Amount);
                Assert.Equal("Coffee beans", line.Description);
            }
        }

        [Fact]
        public void ReadsPriceLevelsByTheirIndex()
        {
            using (var file = new CompanyFileFixture(data => data["PriceLevel"] = JArray.Parse("[{RecordId: 1, LevelIndex: 1, Name: 'Base'}, {RecordId: 2, LevelIndex: 2, Name: 'Trade'}]"), version: 2))
            {
                var levels = file.Readable<PriceLevelDetail>().GetRange(file.CompanyFile).ToList();
                // `LevelIndex` 1 and 2 become the names PriceLevelA and PriceLevelB, and each
                // level's `Value` is the row's `Name`. The order of the result follows the index.
                Assert.Equal(new[] { "PriceLevelA:Base", "PriceLevelB:Trade" }, levels.Select(l => l.Name + ":" + l.Value).ToArray());
            }
        }

        [Fact]
        public void ReadsJournalTransactionHistoryOnlyAPageAtATime()
        {
            using (var file = new CompanyFileFixture(AddJournal, version: 2))
            {
                var repository = file.Readable<JournalTransactionHistory>();
                // The `$top=5` limit is what allows the read at all. The unpaged read further down
                // throws an `ODataException`.
                var options = new ApiODataQueryOptions<JournalTransactionHistory>("$top=5");
                // The repository is passed the options and then `ApplyTo` runs over its result, so
                // the page limit is enforced in both places.
                var history = options.ApplyTo(repository.GetRange(file.CompanyFile, options)).Cast<JournalTransactionHistory>().Single();
                // Amounts are summed without sign: the 100 debit plus the 100 credit gives 200.
                Assert.Equal(200, history.Lines.Sum(l => l.Amount));
                Assert.Throws<Microsoft.Data.OData.ODataException>(() => repository.GetRange(file.CompanyFile).ToList());

                // Ordering by the source transaction's UID is accepted alongside the page limit,
                // and it yields the same single history entry.
                var bySource = new ApiODataQueryOptions<JournalTransactionHistory>("$orderby=SourceTransaction/UID desc&$top=5");
                Assert.Equal(history.UID, repository.GetRange(file.CompanyFile, bySource).Single().UID);
                // Ordering by `DateOccurred` is refused even with a page limit, so only some
                // orderings are allowed.
                Assert.Throws<Microsoft.Data.OData.ODataException>(() => repository.GetRange(file.CompanyFile, new ApiODataQueryOptions<JournalTransactionHistory>("$orderby=DateOccurred&$top=5")).ToList());
            }
        }

        [Fact]
        public void ReadsJournalTransactionsWithTheirSourceAndAccounts()
        {
            using (var file = new CompanyFileFixture(AddJournal, version: 2))
            {
                // The lookup uses the journal transaction's own Uid, not the business event's.
                var transaction = file.Readable<JournalTransaction>().Get(file.CompanyFile, "0a1b2c3d-0000-4000-8000-000000000002");
                Assert.Equal("0a1b2c3d-0000-4000-8000-000000000001", transaction.SourceTransaction.UID.ToString());
                // The lines come back in record id order, debit first, each resolved from its
                // account record id to a display id.
                Assert.Equal(new[] { "6-6100", "1-1100" }, transaction.Lines.Select(l => l.Account.DisplayID).ToArray());
                // An unknown UID yields null rather than an exception.
                Assert.Null(file.Readable<JournalTransaction>().Get(file.CompanyFile, "0a1b2c3d-0000-4000-8000-000000000009"));
            }
        }
    }
}
