/*
 * Round trips on ledger records, namely categories, accounts, jobs, tax codes, currencies, general
 * journals and budgets, plus reads of locations, contacts and equity balances, each on a fresh
 * version 2 fixture. Writes go through Repository4 with SaveByUid and Delete, and are checked by
 * reading back through the same repository or through views derived from them such as journal
 * transactions, journal history and account registers. Query tests pass OData options to GetRange
 * and read PagingAppliedDirectly to learn whether paging was done in the query or left for later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Core;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    public class LedgerRepositoryTests
    {
        [Fact]
        public void CreatesReadsUpdatesAndDeletesACategoryByUid()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<Category>();
                // No UID is given; the save assigns one.
                var created = repository.SaveByUid(file.CompanyFile, new Category { DisplayID = "EAST", Name = "East", IsActive = true }, true);
                Assert.NotEqual(Guid.Empty, created.UID);
                Assert.Equal("East", repository.Get(file.CompanyFile, created.UID.ToString()).Name);

                created.Name = "Eastern";
                // Saving the returned object again updates it by its UID instead of adding a new
                // record.
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Eastern", repository.Get(file.CompanyFile, created.UID.ToString()).Name);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                // After the delete, the sample's three categories remain.
                Assert.Equal(3, repository.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAnAccountUnderItsHeaderAndRefusesOneWithoutAType()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<Account>();
                // Number 6200 with type 14 yields display ID 6-6200 and is placed under header
                // 6-6000.
                var created = repository.SaveByUid(file.CompanyFile, new Account { Number = 6200, Name = "Rent", Type = (AccountType)14, IsActive = true }, true);
                Assert.Equal("6-6200", created.DisplayID);
                Assert.Equal("6-6000", created.ParentAccount.DisplayID);

                created.Name = "Office rent";
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Office rent", repository.Get(file.CompanyFile, created.UID.ToString()).Name);
                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.DoesNotContain(repository.GetRange(file.CompanyFile), a => a.DisplayID == "6-6200");

                // Without a Type the account is refused.
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, new Account { Number = 6300, Name = "Power" }, true));
            }
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesAJob()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<Job>();
                var created = repository.SaveByUid(file.CompanyFile, new Job { Number = "J200", Name = "Refit", IsHeader = false, IsActive = true }, true);
                Assert.Equal("Refit", repository.Get(file.CompanyFile, created.UID.ToString()).Name);

                created.Name = "Shop refit";
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Shop refit", repository.Get(file.CompanyFile, created.UID.ToString()).Name);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                // Only the sample's J100 remains.
                Assert.Equal(new[] { "J100" }, repository.GetRange(file.CompanyFile).Select(j => j.Number).ToArray());
            }
        }

        [Fact]
        public void UpdatesATaxCodesRateAndKeepsItsAccounts()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<TaxCode>();
                var gst = repository.GetRange(file.CompanyFile).Single(t => t.Code == "GST");
                gst.Rate = 12.5m;
                repository.SaveByUid(file.CompanyFile, gst, true);

                var read = repository.Get(file.CompanyFile, gst.UID.ToString());
                Assert.Equal(12.5m, read.Rate);
                // Changing the rate keeps the linked collected-tax account 2-2310.
                Assert.Equal("2-2310", read.TaxCollectedAccount.DisplayID);
            }
        }

        [Fact]
        public void ReadsCurrenciesAndTheSingleLocalCurrency()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The base sample has only the local currency, at rate 1.
                var currency = file.Repository4<Currency>().GetRange(file.CompanyFile).Single();
                Assert.Equal("AUD", currency.Code);
                Assert.Equal(1m, currency.CurrencyRate);
            }
        }

        [Fact]
        public void UpdatesAForeignCurrencysExchangeRate()
        {
            // Adds NZD with a manual rate of 1.1, which the test changes to 1.08 and reads back.
            using (var file = new CompanyFileFixture(data => ((JArray)data["Currency"]).Add(JObject.Parse("{RecordId: 2, Uid: '0a1b2c3d-0000-4000-8000-0000000000c2', Code: 'NZD', Name: 'New Zealand Dollar', ManualExchangeRate: 1.1, IsLocalCurrency: false}")), version: 2))
            {
                var repository = file.Repository4<Currency>();
                var nzd = repository.Get(file.CompanyFile, "0a1b2c3d-0000-4000-8000-0000000000c2");
                nzd.CurrencyRate = 1.08m;
                repository.SaveByUid(file.CompanyFile, nzd, true);
                Assert.Equal(1.08m, repository.Get(file.CompanyFile, nzd.UID.ToString()).CurrencyRate);
            }
        }

        [Fact]
        public void ReadsLocationsAndContactsByScope()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                Assert.Equal("Main store", file.Readable<Location>().GetRange(file.CompanyFile).Single().Name);

                var contacts = file.Readable<Contact>();
                Assert.Equal(new[] { "CUS001", "SUP001" }, contacts.GetRange(file.CompanyFile).Select(c => c.DisplayID).ToArray());
                // The request context's scope limits contacts to customers; without it both the
                // customer and the supplier come back.
                file.WithRequestContext(contacts, "sme-contacts-customer");
                Assert.Equal(new[] { "CUS001" }, contacts.GetRange(file.CompanyFile).Select(c => c.DisplayID).ToArray());
            }
        }

        [Fact]
        public void FiltersAndPagesContactsInTheQueryAndLeavesAnUnsortableOrderOrAnUnmappedFilterToTheService()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var contacts = file.Readable<Contact>();
                // The second part of the or matches nobody, so only SUP001 is returned.
                var filtered = contacts.GetRange(file.CompanyFile, new ApiODataQueryOptions<Contact>("$filter=startswith(DisplayID, 'SUP') or CompanyName eq 'Nobody'"));
                Assert.Equal(new[] { "SUP001" }, filtered.Select(c => c.DisplayID).ToArray());
                // Only CUS001 has a balance over 1000.
                Assert.Equal(new[] { "CUS001" }, contacts.GetRange(file.CompanyFile, new ApiODataQueryOptions<Contact>("$filter=CurrentBalance gt 1000")).Select(c => c.DisplayID).ToArray());

                // Skipping the first of the two contacts and taking one leaves SUP001, with the
                // paging done in the query itself.
                var page = new ApiODataQueryOptions<Contact>("$skip=1&$top=1");
                Assert.Equal(new[] { "SUP001" }, contacts.GetRange(file.CompanyFile, page).Select(c => c.DisplayID).ToArray());
                Assert.True(page.PagingAppliedDirectly);

                // With a descending order the repository does not page: both contacts come back
                // and PagingAppliedDirectly stays false, leaving $orderby and $top to the caller.
                var unsortable = new ApiODataQueryOptions<Contact>("$orderby=DisplayID desc&$top=1");
                Assert.Equal(2, contacts.GetRange(file.CompanyFile, unsortable).Count());
                Assert.False(unsortable.PagingAppliedDirectly);
                // tolower is not mapped into the query, so the filter is not applied here and both
                // contacts are returned.
                Assert.Equal(2, contacts.GetRange(file.CompanyFile, new ApiODataQueryOptions<Contact>("$filter=startswith(tolower(DisplayID), 'sup')")).Count());
            }
        }

        [Fact]
        public void CreatesReadsUpdatesAndDeletesAGeneralJournalAndPostsItsTransaction()
        {
            using (var file = new CompanyFileFixture(CompanyFileFixture.WithoutJournals, version: 2))
            {
                var accounts = file.Repository4<Account>().GetRange(file.CompanyFile).ToDictionary(a => a.DisplayID, a => a.UID);
                var taxCodes = file.Repository4<TaxCode>().GetRange(file.CompanyFile).ToDictionary(t => t.Code, t => t.UID);
                var repository = file.Repository4<GeneralJournal>();
                var created = repository.SaveByUid(file.CompanyFile, new GeneralJournal
                {
                    DisplayID = "GJ000001", DateOccurred = new DateTime(2026, 8, 3), Memo = "Stationery",
                    Lines = new List<GeneralJournalLine>
                    {
                        new GeneralJournalLine { Account = new AccountLink { UID = accounts["6-6100"] }, Amount = 100, TaxCode = new TaxCodeLink { UID = taxCodes["GST"] } },
                        new GeneralJournalLine { Account = new AccountLink { UID = accounts["1-1100"] }, Amount = 110, IsCredit = true, TaxCode = new TaxCodeLink { UID = taxCodes["N-T"] } }
                    }
                }, true);
                // The 100 debit at GST carries 10 of tax, which is why the credit line is 110.
                Assert.Equal(10, created.Lines.Single(l => !l.IsCredit).TaxAmount);

                created.Memo = "Stationery and ink";
                repository.SaveByUid(file.CompanyFile, created, true);
                Assert.Equal("Stationery and ink", repository.Get(file.CompanyFile, created.UID.ToString()).Memo);
                // Single: the saved journal is the only posted transaction in this file.
                var posted = file.Readable<JournalTransaction>().GetRange(file.CompanyFile).Single();
                // The posted line amounts add up to 220, twice the 110 the journal moves.
                Assert.Equal(220, posted.Lines.Sum(l => l.Amount));
                Assert.Equal(SourceTransactionType.GeneralJournal, posted.SourceTransaction.TransactionType);
                Assert.Equal(JournalType.ManualJournal, posted.JournalType);
                // History read with $top=5 still holds one entry, the insert of the posted
                // transaction.
                var history = file.Readable<JournalTransactionHistory>().GetRange(file.CompanyFile, new ApiODataQueryOptions<JournalTransactionHistory>("$top=5")).Single();
                Assert.Equal(new object[] { posted.UID, "GJ000001", JournalTransactionOperationType.Inserted }, new object[] { history.UID, history.DisplayID, history.OperationType });
                // The 110 credit takes 1-1100 from 5000 to 4890, shown as -110 of activity in
                // August, the journal's month.
                Assert.Equal(4890, file.Repository4<Account>().Get(file.CompanyFile, accounts["1-1100"].ToString()).CurrentBalance);
                Assert.Equal(-110, file.Readable<AccountRegister>().GetRange(file.CompanyFile).Single(r => r.Account.DisplayID == "1-1100" && r.Month == 8).Activity);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.Empty(repository.GetRange(file.CompanyFile));
                // Deleting the journal restores the 5000.
                Assert.Equal(5000, file.Repository4<Account>().Get(file.CompanyFile, accounts["1-1100"].ToString()).CurrentBalance);
            }
        }

        [Fact]
        public void UpdatesAndDeletesAJobBudgetAndRefusesAStaleOneOrABalanceSheetAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var job = file.Repository4<Job>().GetRange(file.CompanyFile).Single();
                var accounts = file.Repository4<Account>().GetRange(file.CompanyFile).ToDictionary(a => a.DisplayID, a => new AccountLink { UID = a.UID });
                var repository = file.Repository4<JobBudget>();
                // A job budget is fetched by its job's UID.
                var budget = repository.Get(file.CompanyFile, job.UID.ToString());
                Assert.Equal(5000, budget.Budgets.Single(b => b.Account.DisplayID == "4-4100").Amount);

                // Row version from before the save; a save carrying it after the update is a
                // conflict.
                var stale = budget.RowVersion;
                budget.Budgets = new List<JobAccountBudget> { new JobAccountBudget { Account = accounts["6-6100"], Amount = 750 } };
                var saved = repository.SaveByUid(file.CompanyFile, budget, true);
                Assert.Equal("6-6100", saved.Budgets.Single().Account.DisplayID);

                budget.RowVersion = stale;
                Assert.Throws<DataChangedConflictException>(() => repository.SaveByUid(file.CompanyFile, budget, true));
                // 1-1100 is a balance sheet account, which a job budget refuses.
                saved.Budgets = new List<JobAccountBudget> { new JobAccountBudget { Account = accounts["1-1100"], Amount = 1 } };
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, saved, true));

                repository.Delete(file.CompanyFile, new OperationContext(), job.UID.ToString());
                Assert.Empty(repository.GetRange(file.CompanyFile));
            }
        }

        [Fact]
        public void SetsAndReadsTheAccountBudgetsOfAFinancialYearAndRefusesAMonthOutsideIt()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var sales = file.Repository4<Account>().GetRange(file.CompanyFile).Single(a => a.DisplayID == "4-4100");
                var repository = (IOperationRepositoryEx<IApiCompanyFile, AccountBudget, AccountBudget>)file.Resolve<IOperationRepository<IApiCompanyFile, AccountBudget, AccountBudget>>();
                // FinancialYear stays 2027; only the year and month of the single monthly amount
                // vary.
                AccountBudget Budget(int year, int month) => new AccountBudget
                {
                    FinancialYear = 2027,
                    Budgets = new List<AccountMonthlyBudget> { new AccountMonthlyBudget { Account = new AccountLink { UID = sales.UID }, MonthlyBudgets = new List<MonthlyBudget> { new MonthlyBudget { Year = year, Month = month, Amount = 1000 } } } }
                };

                var saved = repository.Update(file.CompanyFile, Budget(2026, 7), new OperationContext());
                // The year ends in month 6, so financial year 2027 runs from July 2026 to June
                // 2027, and July 2026 is its first month.
                Assert.Equal(6, saved.LastMonthInFinancialYear);
                var monthly = repository.Get(file.CompanyFile, "2027").Budgets.Single(b => b.Account.DisplayID == "4-4100").MonthlyBudgets;
                // The read returns all 12 months, the first holding the 1000 that was set.
                Assert.Equal(12, monthly.Count);
                Assert.Equal(1000, monthly.First().Amount);
                // GetRange with null options lists the one financial year.
                Assert.Equal(new[] { 2027 }, repository.GetRange(file.CompanyFile, null).Select(b => b.FinancialYear).ToArray());

                // July 2027 falls after June 2027, outside the year.
                Assert.Throws<ValidationException>(() => repository.Update(file.CompanyFile, Budget(2027, 7), new OperationContext()));
            }
        }

        [Fact]
        public void ReadsEquityBalancesWithTheCurrentYearsProfitSplitToThePartners()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                // Adds partner earnings accounts 28 and 29 under account 25, a balance of 1000 on
                // account record 27, and profit splits for two years.
                var accounts = (JArray)data["Account"];
                accounts.Add(JObject.Parse("{RecordId: 28, Uid: '0a1b2c3d-0000-4000-8000-0000000000e4', AcctType: 3, AccountNumber: 3810, AccountName: 'Partner A Earnings', ParentPtr: 25, Identifier: '3-3810'}"));
                accounts.Add(JObject.Parse("{RecordId: 29, Uid: '0a1b2c3d-0000-4000-8000-0000000000e5', AcctType: 3, AccountNumber: 3820, AccountName: 'Partner B Earnings', ParentPtr: 25, Identifier: '3-3820'}"));
                ((JArray)data["AccountBalance"]).Add(JObject.Parse("{RecordId: 4, AccountRecordId: 27, CurrentBalance: 1000}"));
                data["ProfitSplit"] = JArray.Parse("[{RecordId: 1, CompanyType: 1, FiscalYear: 2026}, {RecordId: 2, CompanyType: 1, FiscalYear: 2027}]");
                data["ProfitSplitAllocation"] = JArray.Parse("[{RecordId: 1, ProfitSplitId: 1, CurrentEarningsAccountId: 28, AllocationType: 1, AllocationValue: 100, LineNumber: 1}," +
                    " {RecordId: 2, ProfitSplitId: 2, CurrentEarningsAccountId: 28, AllocationType: 1, AllocationValue: 60, LineNumber: 1}," +
                    " {RecordId: 3, ProfitSplitId: 2, CurrentEarningsAccountId: 29, AllocationType: 2, AllocationValue: 150, LineNumber: 2}]");
            }, version: 2))
            {
                var balances = file.Repository4<Account>().GetRange(file.CompanyFile).Where(a => a.DisplayID.StartsWith("3-")).ToDictionary(a => a.DisplayID, a => a.CurrentBalance);
                // 600, 150 and 250 add up to the 1000 added; 600 is 60 percent of it and 150
                // equals the type 2 value, the figures of the 2027 split rather than 2026's single
                // line of 100.
                Assert.Equal(250, balances["3-8000"]);
                Assert.Equal(600, balances["3-3810"]);
                Assert.Equal(150, balances["3-3820"]);
            }
        }

        [Fact]
        public void RefusesAForeignCurrencyGeneralJournalLineWithoutItsForeignAmount()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                // Turns multi-currency on and adds NZD so that the journal can use it.
                data["CompanyPreference"][0]["UseMultiCurrency"] = true;
                ((JArray)data["Currency"]).Add(JObject.Parse("{RecordId: 2, Uid: '0a1b2c3d-0000-4000-8000-0000000000c2', Code: 'NZD', Name: 'New Zealand Dollar', ManualExchangeRate: 1.1, IsLocalCurrency: false}"));
            }, version: 2))
            {
                var accounts = file.Repository4<Account>().GetRange(file.CompanyFile).ToDictionary(a => a.DisplayID, a => new AccountLink { UID = a.UID });
                var journal = new GeneralJournal
                {
                    DisplayID = "GJ000002", DateOccurred = new DateTime(2026, 8, 3), CurrencyExchangeRate = 1.1m,
                    ForeignCurrency = new CurrencyLink { UID = Guid.Parse("0a1b2c3d-0000-4000-8000-0000000000c2"), Code = "NZD" },
                    Lines = new List<GeneralJournalLine>
                    {
                        new GeneralJournalLine { Account = accounts["6-6100"], Amount = 100, AmountForeign = 110 },
                        new GeneralJournalLine { Account = accounts["1-1100"], Amount = 100, IsCredit = true }
                    }
                };
                var error = Assert.Throws<ValidationException>(() => file.Repository4<GeneralJournal>().SaveByUid(file.CompanyFile, journal, true));
                Assert.Contains("Lines[1].AmountForeign", error.Message);
            }
        }
    }
}
