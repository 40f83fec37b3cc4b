/*
 * Each test opens its own fixture, so records written in one test never reach another. Helpers
 * wrap the three ways the tests reach the code: Repository4 for records saved by UID and deleted,
 * Readable for plain reads, and Execute for operations keyed by request and response type.
 * Balances are read back after each write to show what moved and what was restored, and refusals
 * are checked through the error codes of a ValidationException.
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
    /// Money received from customers through the registered repositories: customer payments, their discounts and fees,
    /// online payments settled to the bank and refunded, credit settlements and credit refunds.
    /// </summary>
    public class CustomerPaymentRepositoryTests
    {
        /// <summary>
        /// GUIDs of sale records; CreditNote is not in the base sample and exists only in files
        /// built by OnlineFile.
        /// </summary>
        private const string UnpaidInvoice = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d6";
        private const string PaidInvoice = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d7";
        private const string SamplePayment = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d8";
        private const string CreditNote = "6d1e2f3a-4b5c-4d6e-8f70-8192a3b4c5d9";
        /// <summary>
        /// Fixed links into the sample: the customer of the invoices and the account that receipts
        /// are deposited to.
        /// </summary>
        private static readonly CustomerLink Customer = new CustomerLink { UID = Guid.Parse("cd9dcdc2-4e07-5384-a2cb-dbaac171209f") };
        private static readonly AccountLink Cheque = new AccountLink { UID = Guid.Parse("86703fd0-a593-546a-a668-2fc20f04ec33") };

        /// <summary>The sample file with a credit note of the paid invoice, paid online (the sample payment), and the linked
        /// accounts of undeposited funds, auto deposits and merchant fees (all the cheque account, 2).</summary>
        private static CompanyFileFixture OnlineFile() => new CompanyFileFixture(data =>
        {
            ((JArray)data["BusinessEvent"]).Add(JObject.Parse($"{{RecordId: 40, Uid: '{CreditNote}', Type: 6, Description: '00000003', CardId: 1, DateOccurred: '2026-08-25', TermsId: 1, CachedAmount: -300, CachedTaxAmount: -30, AppliedAmount: 0, AllocatedAmount: 0, OriginalSaleEventId: 2}}"));
            data["BusinessEvent"][2]["TransactionUid"] = "0b7e3c11-2f4a-4d5b-8c6d-7e8f9a0b1c2d";
            // Adds default account rows with RecordIds 13, 23 and 34 (each index plus 10), all
            // pointing at account record 2 and marked as needed.
            foreach (var index in new[] { 3, 13, 24 })
                ((JArray)data["CompanyDefaultAccount"]).Add(JObject.Parse($"{{RecordId: {index + 10}, AccountIndex: {index}, AccountRecordId: 2, IsNeeded: true}}"));
        }, version: 2);

        /// <summary>
        /// Resolves the operation repository registered for this request and response pair and runs
        /// it against the fixture's company file.
        /// </summary>
        private static TResponse Execute<TRequest, TResponse>(CompanyFileFixture file, TRequest request)
            => file.Resolve<IOperationRepository<IApiCompanyFile, TRequest, TResponse>>().Execute(file.CompanyFile, request);

        /// <summary>
        /// Reads the invoice again on each call, so the value reflects writes made after any
        /// earlier read.
        /// </summary>
        private static decimal BalanceDue(CompanyFileFixture file, string invoice)
            => file.Readable<Invoice>().Get(file.CompanyFile, invoice).BalanceDueAmount;

        private static decimal CustomerBalance(CompanyFileFixture file)
            => file.Repository4<Customer>().Get(file.CompanyFile, Customer.UID.ToString()).CurrentBalance;

        /// <summary>
        /// Assert.Throws requires exactly ValidationException, not a subclass, and fails the test
        /// if nothing is thrown; callers search the returned codes with Contains.
        /// </summary>
        private static IEnumerable<int> Codes(Action action)
            => Assert.Throws<ValidationException>(action).ValidationResults.Select(r => r.Error.ErrorCode);

        [Fact]
        public void RecordsAndDeletesACustomerPaymentAgainstTheSampleInvoice()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<CustomerPayment>();
                var payment = repository.SaveByUid(file.CompanyFile, new CustomerPayment
                {
                    Customer = Customer, DepositTo = DepositTo.Account, Account = Cheque, Date = new DateTime(2026, 9, 1),
                    Invoices = new List<CustomerPaymentLine> { new CustomerPaymentLine { Type = CustomerPaymentLineType.Invoice, UID = Guid.Parse(UnpaidInvoice), AmountApplied = 320 } }
                }, true);
                // The amount received is the single line's 320, and the receipt number and memo
                // are generated by the save.
                Assert.Equal(new object[] { "CR000002", 320m, "00000001", "Payment; Harbour Cafe" }, new object[] { payment.ReceiptNumber, payment.AmountReceived, payment.Invoices.Single().Number, payment.Memo });
                // 320 paid against 1320 leaves 1000 owed on the invoice and by the customer; the
                // cheque account shows 5320 after the receipt.
                Assert.Equal(new[] { 1000m, 1000m, 5320m }, new[] { BalanceDue(file, UnpaidInvoice), CustomerBalance(file), file.Repository4<Account>().Get(file.CompanyFile, Cheque.UID.ToString()).CurrentBalance });

                repository.Delete(file.CompanyFile, new OperationContext(), payment.UID.ToString());
                // Deleting the payment puts the full 1320 back on both the invoice and the
                // customer.
                Assert.Equal(new[] { 1320m, 1320m }, new[] { BalanceDue(file, UnpaidInvoice), CustomerBalance(file) });
                // Only the sample's own payment remains.
                Assert.Single(repository.GetRange(file.CompanyFile));
            }
        }

        [Fact]
        public void RefusesAPaymentOfAnUnknownInvoiceOrMoreThanItsBalance()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                CustomerPayment Payment(string invoice, decimal amount) => new CustomerPayment
                {
                    Customer = Customer, DepositTo = DepositTo.Account, Account = Cheque, Date = new DateTime(2026, 9, 1),
                    Invoices = new List<CustomerPaymentLine> { new CustomerPaymentLine { Type = CustomerPaymentLineType.Invoice, UID = Guid.Parse(invoice), AmountApplied = amount } }
                };
                var repository = file.Repository4<CustomerPayment>();
                // A random GUID links to no invoice, giving LinkNotFound.
                Assert.Contains((int)ValidationErrorCodes.LinkNotFound, Codes(() => repository.SaveByUid(file.CompanyFile, Payment(Guid.NewGuid().ToString(), 10), true)));
                // 2000 is more than the 1320 due.
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, Payment(UnpaidInvoice, 2000), true));
                // The balance is unchanged, so neither refused save wrote anything.
                Assert.Equal(1320, BalanceDue(file, UnpaidInvoice));
            }
        }

        [Fact]
        public void CalculatesTheDiscountOfAnEarlyPaymentAndTheFinanceChargeOfALateOne()
        {
            using (var file = new CompanyFileFixture(data =>
            {
                // Term 0 gets a 7-day discount window, 5 for early payment and 3 for late payment.
                data["Term"][0]["NumberOfDaysForDiscount"] = 7;
                data["Term"][0]["DiscountForEarlyPayment"] = 5;
                data["Term"][0]["ChargeForLatePayment"] = 3;
            }, version: 2))
            {
                CustomerPaymentCalculateDiscountsFeesItem Item(int id, DateTime date) => new CustomerPaymentCalculateDiscountsFeesItem
                {
                    RequestID = id, PaymentDate = date, Sale = new CustomerPaymentCalculateDiscountsFeesSale { UID = Guid.Parse(UnpaidInvoice), Type = CustomerPaymentCalculateDiscountsFeesSaleType.Sale }
                };
                // Items are sorted by RequestID so they can be indexed in request order whatever
                // order the response uses.
                var items = Execute<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>(file, new CustomerPaymentCalculateDiscountsFees
                {
                    Items = new[] { Item(1, new DateTime(2026, 8, 5)), Item(2, new DateTime(2026, 9, 30)) }
                }).Items.OrderBy(i => i.RequestID).ToList();

                // 5% of 1320 is 66 for the payment on 5 Aug, before the 8 Aug discount expiry; 3%
                // of 1320 is 39.6 for the one on 30 Sep, after the 31 Aug due date.
                Assert.Equal(new[] { 66m, 0m }, items.Select(i => i.Discount));
                Assert.Equal(new[] { 0m, 39.6m }, items.Select(i => i.FinanceCharge));
                Assert.Equal(new[] { new DateTime(2026, 8, 8), new DateTime(2026, 8, 31), new DateTime(2026, 8, 31) }, new[] { items[0].DiscountExpiryDate, items[0].BalanceDueDate, items[1].BalanceDueDate });
                Assert.All(items, i => Assert.Equal(1320, i.BalanceDue));
            }
        }

        [Fact]
        public void RefusesADiscountCalculationOfAnUnknownSaleOrARepeatedRequest()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                CustomerPaymentCalculateDiscountsFeesItem Item(int id, Guid sale) => new CustomerPaymentCalculateDiscountsFeesItem
                {
                    RequestID = id, PaymentDate = new DateTime(2026, 9, 1), Sale = new CustomerPaymentCalculateDiscountsFeesSale { UID = sale, Type = CustomerPaymentCalculateDiscountsFeesSaleType.Sale }
                };
                // An unknown sale and two items sharing RequestID 1 are each refused, and each
                // with its own code.
                Assert.Contains(16001, Codes(() => Execute<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>(file, new CustomerPaymentCalculateDiscountsFees { Items = new[] { Item(1, Guid.NewGuid()) } })));
                Assert.Contains(16000, Codes(() => Execute<CustomerPaymentCalculateDiscountsFees, CustomerPaymentCalculateDiscountsFeesResponse>(file, new CustomerPaymentCalculateDiscountsFees { Items = new[] { Item(1, Guid.Parse(UnpaidInvoice)), Item(1, Guid.Parse(UnpaidInvoice)) } })));
            }
        }

        [Fact]
        public void RecordsAPaymentWithADiscountSettledAsACreditNote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // 1254 paid plus the 66 discount covers the whole 1320 due.
                var response = Execute<CustomerPaymentRecordWithDiscountsAndFees, CustomerPaymentRecordWithDiscountsAndFeesResponse>(file, new CustomerPaymentRecordWithDiscountsAndFees
                {
                    Customer = Customer, DepositTo = DepositTo.Account, Account = Cheque, Date = new DateTime(2026, 8, 5), PaymentSource = TransactionSource.Manual,
                    Lines = new List<CustomerPaymentRecordWithDiscountsAndFeesLine>
                    {
                        new CustomerPaymentRecordWithDiscountsAndFeesLine { Type = CustomerPaymentLineType.Invoice, Sale = new SaleLink { UID = Guid.Parse(UnpaidInvoice) }, AmountApplied = 1254, DiscountApplied = 66 }
                    }
                });

                Assert.Equal(1254, file.Repository4<CustomerPayment>().Get(file.CompanyFile, response.CustomerPayment.UID.ToString()).AmountReceived);
                // The discount is written as a separate credit settlement, read back through its
                // own repository.
                var settlement = file.Repository4<CreditSettlement>().Get(file.CompanyFile, response.CreditSettlements.Single().UID.ToString());
                // The settlement credits 66 to invoice 00000001 and draws on the invoice the
                // response lists as discount-applied.
                Assert.Equal(new object[] { 66m, "00000001", response.DiscountAppliedInvoices.Single().Number }, new object[] { settlement.CreditAmount, settlement.Lines.Single().Sale.Number, settlement.CreditFromInvoice.Number });
                // Payment and discount together bring the invoice and the customer to 0.
                Assert.Equal(new[] { 0m, 0m }, new[] { BalanceDue(file, UnpaidInvoice), CustomerBalance(file) });
            }
        }

        [Fact]
        public void SettlesTheUndepositedOnlinePaymentOfASaleToTheBankOnce()
        {
            using (var file = OnlineFile())
            {
                // Settles 330 against the paid invoice, whose online payment is still undeposited
                // in the file OnlineFile builds.
                var request = new CustomerPaymentSettlePayments
                {
                    SettlementId = "S-1", SettlementAmount = 330,
                    Lines = new List<CustomerPaymentSettlePaymentsLine> { new CustomerPaymentSettlePaymentsLine { Type = CustomerPaymentLineType.Invoice, Sale = new SaleLink { UID = Guid.Parse(PaidInvoice) } } }
                };
                var deposit = Execute<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>(file, request).BankDeposit;
                Assert.Equal("Online Payments S-1", deposit.Memo);
                // Exactly one payment line now points at deposit event 3.
                Assert.Equal(3, (int)file.Rows("BusinessEventLine").Single(l => (int?)l["DepositedEventId"] == 3)["DepositedEventId"]);

                // Sending the same request again finds no undeposited line left to settle.
                Assert.Contains((int)ValidationErrorCodes.CustomerPaymentSettlePayments_NoLineToBeProcessed, Codes(() => Execute<CustomerPaymentSettlePayments, CustomerPaymentSettlePaymentsResponse>(file, request)));
                // Once the payment has gone to the bank, the payment itself can no longer be
                // deleted.
                Assert.Contains((int)ValidationErrorCodes.BANK_TRANSFER_CANNOT_BE_MODIFIED, Codes(() => file.Repository4<CustomerPayment>().Delete(file.CompanyFile, new OperationContext(), SamplePayment)));
            }
        }

        [Fact]
        public void RefundsTheOnlinePaymentOfACreditNoteAndRefusesARefundAgain()
        {
            using (var file = OnlineFile())
            {
                // Refunds 330, the whole of the credit note's -330 balance.
                var request = new CustomerPaymentRefundPayment
                {
                    Sale = new SaleLink { UID = Guid.Parse(CreditNote) }, TransactionUID = Guid.NewGuid(), Date = new DateTime(2026, 9, 1),
                    RefundedAmount = 330, RefundSource = TransactionSource.Bundled
                };
                var refund = Execute<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>(file, request).PayRefund;
                // The memo is built from the customer's name and the credit note's number.
                Assert.Equal(new object[] { "RF000001", 330m, "Harbour Cafe: Credit from 00000003" },
                    new object[] { refund.RefundNumber, file.Repository4<CreditRefund>().Get(file.CompanyFile, refund.UID.ToString()).Amount, file.Repository4<CreditRefund>().Get(file.CompanyFile, refund.UID.ToString()).Memo });
                Assert.Equal(0, BalanceDue(file, CreditNote));

                // The same request, with the same TransactionUID, is refused as duplicate data.
                Assert.Contains((int)ValidationErrorCodes.DuplicateData, Codes(() => Execute<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>(file, request)));
            }
        }

        [Fact]
        public void RefusesARefundOfAnInvoiceThatIsNotACreditNote()
        {
            using (var file = OnlineFile())
            {
                // The paid invoice holds no credit, so there is nothing to refund.
                var codes = Codes(() => Execute<CustomerPaymentRefundPayment, CustomerPaymentRefundPaymentResponse>(file, new CustomerPaymentRefundPayment
                {
                    Sale = new SaleLink { UID = Guid.Parse(PaidInvoice) }, TransactionUID = Guid.NewGuid(), Date = new DateTime(2026, 9, 1), RefundedAmount = 330, RefundSource = TransactionSource.Bundled
                }));
                Assert.Contains((int)ValidationErrorCodes.InvoiceNotInCreditStatusFirst, codes);
            }
        }

        [Fact]
        public void SettlesACreditNoteAgainstAnInvoiceAndDeletesTheSettlement()
        {
            using (var file = OnlineFile())
            {
                var repository = file.Repository4<CreditSettlement>();
                var settlement = repository.SaveByUid(file.CompanyFile, new CreditSettlement
                {
                    Customer = Customer, CreditFromInvoice = new InvoiceLink { UID = Guid.Parse(CreditNote) }, Date = new DateTime(2026, 9, 1),
                    Lines = new List<CreditSettlementLine> { new CreditSettlementLine { Type = CreditSettlementLineType.Invoice, Sale = new SaleLink { UID = Guid.Parse(UnpaidInvoice) }, AmountApplied = 100 } }
                }, true);
                Assert.Equal(new object[] { "CS000001", 100m, "Harbour Cafe: Credit from 00000003" }, new object[] { settlement.Number, settlement.CreditAmount, settlement.Memo });
                // 100 moves the invoice from 1320 to 1220 and the credit note from -330 to -230.
                Assert.Equal(new[] { 1220m, -230m }, new[] { BalanceDue(file, UnpaidInvoice), BalanceDue(file, CreditNote) });
                // Exactly one journal transaction has the settlement as its source.
                var posted = file.Readable<JournalTransaction>().GetRange(file.CompanyFile).Single(t => t.SourceTransaction.UID == settlement.UID);
                Assert.Equal(new object[] { SourceTransactionType.CreditSettlement, JournalType.Sales }, new object[] { posted.SourceTransaction.TransactionType, posted.JournalType });

                repository.Delete(file.CompanyFile, new OperationContext(), settlement.UID.ToString());
                // Deleting the settlement restores both balances.
                Assert.Equal(new[] { 1320m, -330m }, new[] { BalanceDue(file, UnpaidInvoice), BalanceDue(file, CreditNote) });
            }
        }

        [Fact]
        public void RefusesACreditSettlementOfMoreThanTheCreditOrFromAnInvoiceNotInCredit()
        {
            using (var file = OnlineFile())
            {
                CreditSettlement Settlement(string from, decimal amount) => new CreditSettlement
                {
                    Customer = Customer, CreditFromInvoice = new InvoiceLink { UID = Guid.Parse(from) }, Date = new DateTime(2026, 9, 1),
                    Lines = new List<CreditSettlementLine> { new CreditSettlementLine { Type = CreditSettlementLineType.Invoice, Sale = new SaleLink { UID = Guid.Parse(UnpaidInvoice) }, AmountApplied = amount } }
                };
                var repository = file.Repository4<CreditSettlement>();
                // 400 is more than the 330 credit of the note.
                Assert.Contains((int)ValidationErrorCodes.CreditSettlementAmountAppliedIsGreaterThanCreditOfSourceDocument, Codes(() => repository.SaveByUid(file.CompanyFile, Settlement(CreditNote, 400), true)));
                // The unpaid invoice is a sale, not a credit, so it cannot be the source of a
                // settlement.
                Assert.Contains((int)ValidationErrorCodes.CreditSettlementInvoiceNotInOpenStatus, Codes(() => repository.SaveByUid(file.CompanyFile, Settlement(UnpaidInvoice, 10), true)));
            }
        }

        [Fact]
        public void RefundsPartOfACreditNoteAndDeletesTheRefund()
        {
            using (var file = OnlineFile())
            {
                // Cast to the concrete repository, whose GetDocument is called at the end of the
                // test.
                var repository = (CreditRefundRepository)file.Repository4<CreditRefund>();
                var refund = repository.SaveByUid(file.CompanyFile, new CreditRefund
                {
                    Invoice = new InvoiceLink { UID = Guid.Parse(CreditNote) }, Customer = Customer, Account = Cheque, Date = new DateTime(2026, 9, 1), Amount = 100
                }, true);
                // Payee spans several lines; splitting on '\r' and '\n' separately leaves an empty
                // entry inside each "\r\n" break, which is why the address is read at index 2, not
                // 1.
                Assert.Equal(new object[] { "00000003", "Harbour Cafe", "1 Quay St", -230m },
                    new object[] { refund.Invoice.Number, refund.Payee.Split('\r', '\n')[0], refund.Payee.Split('\r', '\n')[2], BalanceDue(file, CreditNote) });

                repository.Delete(file.CompanyFile, new OperationContext(), refund.UID.ToString());
                // Deleting the refund puts the 100 back, returning the credit to -330.
                Assert.Equal(-330, BalanceDue(file, CreditNote));
                // A UID that matches no refund gives ResourceNotFoundException from GetDocument.
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, Guid.NewGuid(), new Uri("https://localhost/cf/Sale/CreditRefund/")));
            }
        }
    }
}
