/*
 * Checks the account repository against a fixture company file: saving, reading, renaming and
 * deleting an account, keeping or refusing bank details, and reading accounting properties, linked
 * accounts and account registers. Each test opens its own fixture in a using block, so changes
 * made in one test are disposed with it and never reach the next.
 */
using System.Linq;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version1
{
    public class AccountRepositoryTests
    {
        [Fact]
        public void CreatesReadsUpdatesAndDeletesAnAccount()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<Account>();
                // Only the code 6-6200 is given, yet the saved account comes back with parent
                // 6-6000, and its opening balance of 100 reads back as the current balance.
                var created = repository.Save(file.CompanyFile, new Account { Id = "6-6200", AccountName = "Rent", TaxCodeId = "GST", OpeningAccountBalance = 100 });
                Assert.Equal("6-6200", created.Id);
                Assert.Equal("6-6000", created.ParentAccountId);
                Assert.Equal("GST", created.TaxCodeId);
                Assert.Equal(100, created.CurrentAccountBalance);

                created.AccountName = "Office Rent";
                // The same object returned by the first save is saved again, so this is an update
                // of 6-6200 and not a second insert.
                repository.Save(file.CompanyFile, created);
                Assert.Equal("Office Rent", repository.Get(file.CompanyFile, "6-6200").AccountName);

                repository.Delete(file.CompanyFile, "6-6200");
                // After a delete, Get returns null rather than throwing. The fixture's own
                // accounts, 20 of them, are all that remain.
                Assert.Null(repository.Get(file.CompanyFile, "6-6200"));
                Assert.Equal(20, repository.GetRange(file.CompanyFile).Count());
            }
        }

        [Fact]
        public void KeepsBankDetailsAndRefusesABankAccountNumberWithoutBsb()
        {
            using (var file = new CompanyFileFixture())
            {
                var repository = file.Repository<Account>();
                // The bank account number is given in full, with its dashed leading part, and is
                // kept unchanged as written.
                var account = new Account { Id = "1-1300", AccountName = "Savings", BankingDetails = new BankingDetails { BankAccountNumber = "062-000-12345678", BankAccountName = "Savings" } };
                var created = repository.Save(file.CompanyFile, account);
                Assert.Equal("062-000-12345678", created.BankingDetails.BankAccountNumber);

                // Changing the Id makes the second save a new account, 1-1400, rather than an
                // update of 1-1300.
                account.Id = "1-1400";
                account.BankingDetails.BankAccountNumber = "12345678";
                Assert.Throws<ValidationException>(() => repository.Save(file.CompanyFile, account));
                // The refused save leaves nothing behind under the new code.
                Assert.Null(repository.Get(file.CompanyFile, "1-1400"));
            }
        }

        [Fact]
        public void ReadsAccountingPropertiesLinkedAccountsAndRegisters()
        {
            using (var file = new CompanyFileFixture())
            {
                // The fixture holds exactly one accounting properties record, so Single fails if
                // there are none or several.
                var properties = file.Readable<AccountingProperties>().GetRange(file.CompanyFile).Single();
                Assert.Equal(2027, properties.CurrentFinancialYear);
                Assert.Equal(6, properties.LastMonthFinancialYear);

                // Linked accounts are read by the string id "23", not by an account code.
                var linked = file.Readable<LinkedAccount>().Get(file.CompanyFile, "23");
                Assert.Equal("UndepositedFunds", linked.Description);
                Assert.Equal("1-1100", linked.LinkedAccountId);

                // Only the register row of 4-4100 is checked: activity 1200 in month 7.
                var register = file.Readable<AccountRegister>().GetRange(file.CompanyFile).Single(r => r.AccountId == "4-4100");
                Assert.Equal(1200, register.Activity);
                Assert.Equal(7, register.Month);
            }
        }
    }
}
