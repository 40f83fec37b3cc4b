/*
 * Drives the version 2 banking repositories against fixture company files created with version 2.
 * The helpers resolve a repository or operation from the fixture, give it a request context or
 * request URI, then write transactions and read account balances back to check how they posted.
 * Spend money, receive money and transfer tests all start from a cheque balance of 5000, and each
 * test opens its own fixture. The last tests collect the validation error codes a refused save or
 * query raises, through Codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Spend, receive and transfer money, bank feeds and their auto approval, and the bank reconciliation and transaction
    /// coding reports through their registered repositories (writes behind the licence check), then their rules.
    /// </summary>
    public class BankingRepositoryTests
    {
        /// <summary>
        /// UID of a spend money transaction already in the sample data; the default fixture does
        /// not allow it to be edited.
        /// </summary>
        private const string SampleSpendMoney = "7e2a4c10-5b3d-4f6e-9a81-2c3d4e5f6a01";
        /// <summary>
        /// Base URI of the reconciliation report, ending in "?" so a query string can be appended
        /// directly.
        /// </summary>
        private const string Report = "http://localhost/BankReconciliationReport?";
        /// <summary>
        /// The links below name sample accounts, a tax code and a contact by UID only.
        /// </summary>
        private static readonly AccountLink Cheque = new AccountLink { UID = Guid.Parse("86703fd0-a593-546a-a668-2fc20f04ec33") };
        private static readonly AccountLink Debtors = new AccountLink { UID = Guid.Parse("cb37e568-a958-51c1-93f7-c3cc2d46fe9d") };
        private static readonly AccountLink Sales = new AccountLink { UID = Guid.Parse("bab1b36d-34d6-5301-bd7f-8ba7794da382") };
        private static readonly AccountLink OfficeSupplies = new AccountLink { UID = Guid.Parse("08b0869c-f9bf-5b4e-b9f5-e9e4469f39e2") };
        private static readonly TaxCodeLink Gst = new TaxCodeLink { UID = Guid.Parse("fe773b96-8d09-56d7-9890-5df8bcdde110") };
        private static readonly ContactLink Cafe = new ContactLink { UID = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f") };
        /// <summary>
        /// Must equal the DataFileId written into FileProfile, so that bank feed messages carrying
        /// it are taken as meant for this file.
        /// </summary>
        private static readonly Guid FileId = Guid.Parse("5b2e8f3c-1a4d-4e6f-8a9b-0c1d2e3f4a5b");

        /// <summary>A company file whose saved transactions may be changed (the sample's may not).</summary>
        private static CompanyFileFixture ChangeableFile(Action<JObject> edit = null) => new CompanyFileFixture(data =>
        {
            // Turns on the preference that allows saved transactions to be changed, and only then
            // applies the caller's own edit.
            data["CompanyPreference"][0]["ChangeableTransactions"] = true;
            edit?.Invoke(data);
        }, version: 2);

        /// <summary>
        /// The repository needs the fixture's request context, so it is wrapped before it is used.
        /// </summary>
        private static IRepository3<IApiCompanyFile, T, string> Repository3<T>(CompanyFileFixture file)
            => file.WithRequestContext(file.Resolve<IRepository3<IApiCompanyFile, T, string>>());

        private static TResponse Execute<TRequest, TResponse>(CompanyFileFixture file, TRequest request)
            => file.Resolve<IOperationRepository<IApiCompanyFile, TRequest, TResponse>>().Execute(file.CompanyFile, request);

        /// <summary>
        /// Reads the balance through the version 4 account repository, keyed by the account UID as
        /// a string.
        /// </summary>
        private static decimal Balance(CompanyFileFixture file, AccountLink account)
            => file.Repository4<Account>().Get(file.CompanyFile, account.UID.ToString()).CurrentBalance;

        /// <summary>
        /// Fails the test unless the write throws a ValidationException, and returns every error
        /// code it carries, in order.
        /// </summary>
        private static ValidationErrorCodes[] Codes(Action write)
            => Assert.Throws<ValidationException>(write).ValidationResults.Select(r => (ValidationErrorCodes)r.Error.ErrorCode).ToArray();

        /// <summary>
        /// The report reads its parameters from the request URI, so the query is attached to the
        /// repository before GetRange.
        /// </summary>
        private static BankReconciliationReport ReconciliationReport(CompanyFileFixture file, string query)
            => file.WithRequestUri(file.Readable<BankReconciliationReport>(), Report + query).GetRange(file.CompanyFile).SingleOrDefault();

        /// <summary>
        /// A tax-inclusive payment from the cheque account; for example one 110 line under GST
        /// holds 100 plus 10 tax.
        /// </summary>
        private static SpendMoneyTxn Payment(params SpendMoneyTxnLine[] lines) => new SpendMoneyTxn
        {
            Date = new DateTime(2026, 8, 20), PayFrom = PayFrom.Account, Account = Cheque, IsTaxInclusive = true, Memo = "Toner",
            Lines = lines.ToList()
        };

        private static SpendMoneyTxnLine PaymentLine(decimal amount, JobLink job = null)
            => new SpendMoneyTxnLine { Account = OfficeSupplies, TaxCode = Gst, Amount = amount, Job = job };

        [Fact]
        public void CreatesUpdatesAndDeletesASpendMoneyTransactionPostingItToTheAccounts()
        {
            using (var file = ChangeableFile())
            {
                var repository = Repository3<SpendMoneyTxn>(file);
                // A 110 tax-inclusive line gives 110 paid with 10 of tax, and the next payment
                // number, "101".
                var created = repository.Save(file.CompanyFile, new OperationContext(), Payment(PaymentLine(110)));
                Assert.Equal(new[] { 110m, 10m }, new[] { created.AmountPaid, created.TotalTax });
                Assert.Equal("101", created.PaymentNumber);
                // The cheque account drops by the full 110 to 4890, while office supplies gets
                // only the 100 net of tax.
                Assert.Equal(new[] { 4890m, 100m }, new[] { Balance(file, Cheque), Balance(file, OfficeSupplies) });

                created.Lines.Single().Amount = 220;
                Assert.Equal(220, repository.Save(file.CompanyFile, new OperationContext(), created).AmountPaid);
                // Raising the line to 220 reposts the payment instead of adding to it: 5000 - 220
                // = 4780.
                Assert.Equal(4780, Balance(file, Cheque));

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.Null(repository.Get(file.CompanyFile, created.UID.ToString()));
                // Deleting the payment reverses its posting and brings the cheque balance back to
                // 5000.
                Assert.Equal(5000, Balance(file, Cheque));
                // The document of a deleted transaction can no longer be found.
                Assert.Throws<ResourceNotFoundException>(() => ((SpendMoneyTxnRepository)repository).GetDocument(file.CompanyFile, created.UID, new Uri("https://localhost/cf/Banking/SpendMoneyTxn/")));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesAReceiveMoneyTransactionWithItsPaymentMethod()
        {
            // Without the undeposited funds linked account, money received into the cheque account reads as deposited to it.
            using (var file = ChangeableFile(data => ((JArray)data["CompanyDefaultAccount"]).RemoveAt(1)))
            {
                var repository = Repository3<ReceiveMoneyTxn>(file);
                // Tax-exclusive, since IsTaxInclusive is not set: 200 plus 10 percent GST gives
                // 220 received.
                var created = repository.Save(file.CompanyFile, new OperationContext(), new ReceiveMoneyTxn
                {
                    DepositTo = DepositTo.Account, Account = Cheque, Contact = Cafe, Date = new DateTime(2026, 8, 21), PaymentMethod = "Cash",
                    Lines = new List<ReceiveMoneyTxnLine> { new ReceiveMoneyTxnLine { Account = Sales, TaxCode = Gst, Amount = 200 } }
                });
                Assert.Equal(new[] { 220m, 20m }, new[] { created.AmountReceived, created.TotalTax });
                // The receipt number "2" is the next one in the sample data.
                Assert.Equal(new object[] { DepositTo.Account, "Cash", "2" }, new object[] { created.DepositTo, created.PaymentMethod, created.ReceiptNumber });
                // The cheque account rises by 220 to 5220, and sales by the net 200.
                Assert.Equal(new[] { 5220m, 1400m }, new[] { Balance(file, Cheque), Balance(file, Sales) });

                created.IsTaxInclusive = true;
                // Once the 200 is counted as tax inclusive, it is the whole amount received.
                Assert.Equal(200, repository.Save(file.CompanyFile, new OperationContext(), created).AmountReceived);

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                Assert.Equal(5000, Balance(file, Cheque));
            }
        }

        [Fact]
        public void CreatesUpdatesAndDeletesATransferOfMoney()
        {
            using (var file = ChangeableFile())
            {
                var repository = file.Repository4<TransferMoneyTxn>();
                // The transfer is saved through the version 4 repository by UID rather than
                // through Repository3.
                var created = repository.SaveByUid(file.CompanyFile, new TransferMoneyTxn
                {
                    Date = new DateTime(2026, 8, 22), FromAccount = Cheque, ToAccount = Debtors, Amount = 300, Memo = "Float"
                }, true);
                Assert.Equal(new object[] { "1", Debtors.UID, 300m }, new object[] { created.TransferNumber, created.ToAccount.UID, created.Amount });
                // 300 leaves the cheque account for Debtors: 5000 - 300 = 4700.
                Assert.Equal(new[] { 4700m, 300m }, new[] { Balance(file, Cheque), Balance(file, Debtors) });

                created.Amount = 250;
                // Lowering the amount to 250 reposts it, leaving 4750 in the cheque account.
                Assert.Equal(250, repository.SaveByUid(file.CompanyFile, created, true).Amount);
                Assert.Equal(4750, Balance(file, Cheque));

                repository.Delete(file.CompanyFile, new OperationContext(), created.UID.ToString());
                // The sample file has no transfers of its own, so after the delete none remain.
                Assert.Empty(repository.GetRange(file.CompanyFile));
                Assert.Equal(5000, Balance(file, Cheque));
            }
        }

        [Fact]
        public void AddsTheNewTransactionsOfABankFeedMessage()
        {
            using (var file = new CompanyFileFixture(data => data["FileProfile"][0]["DataFileId"] = FileId.ToString(), version: 2))
            {
                var message = new BankFeeds
                {
                    ConsumptionId = FileId, FeedId = "CBA-12345678", MessageId = "M1",
                    Account = new BankFeedsAccount
                    {
                        InstitutionName = "Commonwealth Bank", BalanceDate = "2026-08-31",
                        Transactions = new[]
                        {
                            new BankFeedsTransaction { TransactionId = "T-0001", ValueDate = "2026-08-05", Amount = -110, TranCode = "50" },
                            new BankFeedsTransaction { TransactionId = "T-0003", ValueDate = "2026-08-25", Amount = 75.5m, Narration = "DEPOSIT", TranCode = "30" }
                        }
                    }
                };
                // T-0001 is already a feed transaction in the sample data, so only T-0003 counts
                // as new.
                Assert.Equal(1, Execute<BankFeeds, BankFeedsResponse>(file, message).NoOfTransactions);
                var added = file.Readable<Statement>().GetRange(file.CompanyFile).Single(s => s.Description == "DEPOSIT");
                Assert.Equal(75.5m, added.Amount);
            }
        }

        [Fact]
        public void AutoApprovesTheFeedTransactionsThatMatchSpendMoney()
        {
            using (var file = new CompanyFileFixture(data => data["CompanyPreference"][0]["BankFeedsAutoApproval"] = true, version: 2))
            {
                // The second feed id is unknown; the call still succeeds, and the failure shows up
                // in that feed's own result.
                var response = Execute<AutoApproval, AutoApprovalResponse>(file, new AutoApproval { BankFeedTranslatorAccountIds = new[] { "CBA-12345678", "NO-SUCH-FEED" } });
                var infos = response.AutoApprovalResponseInfos.ToList();
                // Results come back in the order of the feed ids sent.
                Assert.Equal(1, infos[0].NumberOfApprovedTransactions);
                Assert.NotNull(infos[1].AutoApprovalExceptionInfo);

                // The feed transaction that was approved has its business event set to 4.
                var feedRow = file.Rows("BankFeedTransaction").Single(r => (string)r["TransactionId"] == "T-0001");
                Assert.Equal(4, (int)feedRow["BusinessEventId"]);
                var august = file.Readable<TransactionCodingSummaryMonth>().GetRange(file.CompanyFile).Single(m => m.Month == 8);
                // After approval August has no uncoded feed transactions left and one auto-coded
                // one.
                Assert.Equal(new[] { 0, 1 }, new[] { august.TotalUncoded, august.TotalAutoCoded });
            }

            // The default fixture has auto approval off, so the call reports that preference as
            // disabled instead of approving.
            using (var file = new CompanyFileFixture(version: 2))
            {
                Assert.True(Execute<AutoApproval, AutoApprovalResponse>(file, new AutoApproval { BankFeedTranslatorAccountIds = new[] { "CBA-12345678" } }).IsBankFeedsAutoApprovalPreferenceDisabled);
            }
        }

        [Fact]
        public void ReportsTheOutstandingChequesOfABankAccount()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                CompanyFileFixture.WithoutJournals(data);
                // The payment's contact is made an individual with no company name, so the report
                // shows the payee as "Lee, Ann": last name, then first name.
                data["Card"][0]["IsIndividual"] = true;
                data["Card"][0]["Name"] = "Lee";
                data["Card"][0]["Name2"] = "Ann";
                data["Card"][0]["CompanyName"] = null;
            }, version: 2))
            {
                var payment = Payment(PaymentLine(110));
                payment.Contact = Cafe;
                Repository3<SpendMoneyTxn>(file).Save(file.CompanyFile, new OperationContext(), payment);
                var report = ReconciliationReport(file, "asOfDate=2026-08-31&accountUID=" + Cheque.UID);
                Assert.Equal("1-1100    Cheque Account", report.Account);
                // The 110 payment is still outstanding, so the bank balance of 4890 plus 110 gives
                // the expected 5000 on the statement.
                Assert.Equal(new[] { "$4,890.00", "$110.00", "$5,000.00" }, new[] { report.BalanceOnBankStatementDate, report.FooterLine1Amount, report.ExpectedBalanceOnStatement });
                // The unpresented payment is the only detail under the Cheque Deposit group,
                // listed by its payment number.
                var cheque = report.BankReconciliationAccountGroupList.Single(g => g.GroupName == "Cheque Deposit").BankReconciliationAccountDetailList.Single();
                Assert.Equal(new[] { "101", "Lee, Ann" }, new[] { cheque.IDNo, cheque.MemoOrPayee });
            }
        }

        [Fact]
        public void SummarisesTheUncodedFeedTransactionsByMonth()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var months = file.Readable<TransactionCodingSummaryMonth>().GetRange(file.CompanyFile).ToList();
                // Months come newest first, and each has one uncoded feed transaction.
                Assert.Equal(new[] { "2026-8:1", "2026-7:1" }, months.Select(m => $"{m.Year}-{m.Month}:{m.TotalUncoded}").ToArray());
            }
        }

        [Fact]
        public void ChecksASpendMoneyTransactionBeforeSavingIt()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<SpendMoneyTxn>(file);
                // Each save is wrapped as an Action, so Codes can run it and collect what it
                // throws.
                Action save(SpendMoneyTxn payment) => () => repository.Save(file.CompanyFile, new OperationContext(), payment);

                var withoutAccount = Payment(PaymentLine(10));
                withoutAccount.Account = null;
                // Codes may hold other errors too; each check needs only its own code among them.
                Assert.Contains(ValidationErrorCodes.Account_Required_For_Contact, Codes(save(withoutAccount)));

                var electronic = Payment(PaymentLine(10));
                electronic.PayFrom = PayFrom.ElectronicPayment;
                Assert.Contains(ValidationErrorCodes.Account_Payment_No_MultiCurrency, Codes(save(electronic)));

                var job = new JobLink { UID = Guid.Parse("22e2fd40-4603-5a6f-a43f-8c5358f41cfb") };
                // Two lines with the same account and the same job are refused.
                Assert.Contains(ValidationErrorCodes.LineAccountAndJobRepeated, Codes(save(Payment(PaymentLine(10, job), PaymentLine(20, job)))));
                // A job UID that matches no job is refused.
                Assert.Contains(ValidationErrorCodes.JobFromUIDNotFoundId, Codes(save(Payment(PaymentLine(10, new JobLink { UID = Guid.NewGuid() })))));

                var foreign = Payment(PaymentLine(10));
                foreign.ForeignCurrency = new CurrencyLink { UID = Guid.NewGuid() };
                // A foreign currency on this cash-based payment is refused.
                Assert.Contains(ValidationErrorCodes.ForeignCurrencyWithCashBasedEventsNotSupported, Codes(save(foreign)));

                var saved = repository.Get(file.CompanyFile, SampleSpendMoney);
                saved.Lines.Single().Amount = 50;
                // The default fixture does not allow changing saved transactions, so editing the
                // sample payment is refused.
                Assert.Contains(ValidationErrorCodes.TransactionNotEditable, Codes(save(saved)));
            }
        }

        [Fact]
        public void ChecksAReceiveMoneyTransactionBeforeSavingIt()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = Repository3<ReceiveMoneyTxn>(file);
                ReceiveMoneyTxn receipt(DepositTo depositTo, string method, AccountLink lineAccount) => new ReceiveMoneyTxn
                {
                    DepositTo = depositTo, Account = Cheque, Date = new DateTime(2026, 8, 21), PaymentMethod = method,
                    Lines = new List<ReceiveMoneyTxnLine> { new ReceiveMoneyTxnLine { Account = lineAccount, TaxCode = Gst, Amount = 10 } }
                };
                Action save(ReceiveMoneyTxn r) => () => repository.Save(file.CompanyFile, new OperationContext(), r);

                // The default fixture refuses a deposit to undeposited funds, reporting that no
                // linked account is assigned.
                Assert.Contains(ValidationErrorCodes.NoUndepositLinkedAccountAssigned, Codes(save(receipt(DepositTo.UndepositedFunds, null, Sales))));
                // "Barter" is not a known payment method.
                Assert.Contains(ValidationErrorCodes.Payment_Method_NotFound, Codes(save(receipt(DepositTo.Account, "Barter", Sales))));
                // A line without an account is refused as missing a mandatory link.
                Assert.Contains(ValidationErrorCodes.CommonAccountLinkIsMandatory, Codes(save(receipt(DepositTo.Account, null, null))));
                // A line account UID that matches no account is refused.
                Assert.Contains(ValidationErrorCodes.AccountNotFound, Codes(save(receipt(DepositTo.Account, null, new AccountLink { UID = Guid.NewGuid() }))));
            }
        }

        [Fact]
        public void RefusesATransferToTheAccountItComesFrom()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var transfer = new TransferMoneyTxn { Date = new DateTime(2026, 8, 22), FromAccount = Cheque, ToAccount = Cheque, Amount = 10 };
                // Equal rather than Contains: a transfer to its own account raises exactly this
                // one error.
                Assert.Equal(new[] { ValidationErrorCodes.TransferMoneyFromAndToAccountsMustDiffer },
                    Codes(() => file.Repository4<TransferMoneyTxn>().SaveByUid(file.CompanyFile, transfer, true)));
            }
        }

        [Fact]
        public void RefusesABankFeedMessageOfAnotherFileOrInstitution()
        {
            using (var file = new CompanyFileFixture(data => data["FileProfile"][0]["DataFileId"] = FileId.ToString(), version: 2))
            {
                BankFeeds message(Guid consumptionId, string institution) => new BankFeeds
                {
                    ConsumptionId = consumptionId, FeedId = "CBA-12345678",
                    Account = new BankFeedsAccount { InstitutionName = institution, Transactions = new BankFeedsTransaction[0] }
                };
                // A consumption id other than the file's DataFileId is refused as the wrong
                // company file.
                Assert.Equal(new[] { ValidationErrorCodes.InvalidCompanyFilePath }, Codes(() => Execute<BankFeeds, BankFeedsResponse>(file, message(Guid.NewGuid(), "Commonwealth Bank"))));
                // The file is right but the institution differs from the feed's, so only the
                // institution name is refused.
                Assert.Equal(new[] { ValidationErrorCodes.InvalidInstitutionName }, Codes(() => Execute<BankFeeds, BankFeedsResponse>(file, message(FileId, "Westpac"))));
            }
        }

        /// <summary>
        /// Each query fails on one parameter: accountUID is missing, the date is not in
        /// year-month-day form, or the account UID is not a GUID or names no account.
        /// </summary>
        [Theory]
        [InlineData("asOfDate=2026-08-31", ValidationErrorCodes.RequiredQueryParameterNotProvided)]
        [InlineData("asOfDate=31/08/2026&accountUID=86703fd0-a593-546a-a668-2fc20f04ec33", ValidationErrorCodes.InvalidDateFormat)]
        [InlineData("asOfDate=2026-08-31&accountUID=cheque", ValidationErrorCodes.AccountUidInvalid)]
        [InlineData("asOfDate=2026-08-31&accountUID=00000000-0000-0000-0000-000000000001", ValidationErrorCodes.AccountUidInvalid)]
        public void ChecksTheDateParametersOfTheReconciliationReport(string query, ValidationErrorCodes code)
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Each bad query raises exactly one error code.
                Assert.Equal(new[] { code }, Codes(() => ReconciliationReport(file, query)));
            }
        }
    }
}
