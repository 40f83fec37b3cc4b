/*
 * Checks the general journal repository on a fixture with its journals removed. A journal is
 * created, updated and deleted, and the test follows its posting into journal transactions and
 * account balances. It also checks that an unknown tax code or category is refused and that a
 * refused journal saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class GeneralJournalRepositoryTests
    {
        /// <summary>
        /// Builds a balanced journal: a 100 debit to 6-6100 under the given tax code and a 110
        /// credit to 1-1100. The credit matches the debit plus 10 percent GST.
        /// </summary>
        private static GeneralJournal Journal(string id, string taxCode = "GST") => new GeneralJournal
        {
            Id = id, DateOccurred = new DateTime(2026, 8, 3), Memo = "Stationery", CategoryId = "ADMIN",
            Lines = new List<GeneralJournalLine>
            {
                new GeneralJournalLine { AccountId = "6-6100", Amount = 100, TaxCodeId = taxCode, JobId = "J100" },
                new GeneralJournalLine { AccountId = "1-1100", Amount = 110, IsCredit = true, TaxCodeId = "N-T" }
            }
        };

        [Fact]
        public void CreatesReadsUpdatesAndDeletesAGeneralJournal()
        {
            // WithoutJournals empties the fixture's journals, so the new journal is the only one
            // and its transaction can be taken with Single.
            using (var file = new CompanyFileFixture(CompanyFileFixture.WithoutJournals))
            {
                var repository = file.Repository<GeneralJournal>();
                var created = repository.Save(file.CompanyFile, Journal("GJ000001"));
                Assert.Equal("GJ000001", created.Id);
                // The tax on the 100 debit line works out to 10.
                Assert.Equal(10, created.Lines.Single(l => !l.IsCredit).TaxAmount);
                Assert.Equal("6-6100", created.Lines.First().AccountId);

                created.Memo = "Stationery and ink";
                repository.Save(file.CompanyFile, created);
                Assert.Equal("Stationery and ink", repository.Get(file.CompanyFile, "GJ000001").Memo);

                var transaction = file.Readable<JournalTransaction>().GetRange(file.CompanyFile).Single();
                // The posted transaction holds the 100 debit, the 110 credit and a tax line of 10
                // on 2-2330, which sum to 220.
                Assert.Equal(220, transaction.Lines.Sum(l => l.Amount));
                Assert.Contains(transaction.Lines, l => l.AccountId == "2-2330" && l.Amount == 10);
                // The 110 credit brings 1-1100 down to 4890.
                Assert.Equal(4890, file.Repository<Account>().Get(file.CompanyFile, "1-1100").CurrentAccountBalance);

                repository.Delete(file.CompanyFile, "GJ000001");
                Assert.Empty(repository.GetRange(file.CompanyFile));
                // Deleting the journal also removes its posted transaction.
                Assert.Empty(file.Readable<JournalTransaction>().GetRange(file.CompanyFile));
            }
        }

        [Fact]
        public void RefusesAnUnknownTaxCodeOrCategory()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<GeneralJournal>();
                // XYZ names no tax code, so the first journal is refused.
                Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, Journal("GJ000002", "XYZ")));
                var journal = Journal("GJ000003");
                journal.CategoryId = "NONE";
                Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, journal));
                // Neither refused journal leaves a row behind.
                Assert.Empty(repository.GetRange(file.CompanyFile));
            }
        }
    }
}
