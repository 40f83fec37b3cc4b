/*
 * Exercises payments to the fixture's supplier. Its balance of 406 is the 220 due on the unpaid
 * bill plus the 208 on the part-paid bill, less the 22 the debit note is in credit. Supplier
 * payments, debit settlements and debit refunds are saved and deleted through Repository4<T>().
 * Discount calculation and payments with discounts and fees go through the operation repository
 * that Execute resolves. After each change the tests read back the balances, and after each delete
 * they check the earlier balances return. Refusals are checked by the error codes that Codes
 * collects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.AccountRight.API.Adapter.Version2;
using VALNEVIK.AccountRight.API.Adapter.Version2.Validation;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using Xunit;

namespace VALNEVIK.AccountRight.API.Adapter.Tests.Version2
{
    /// <summary>
    /// Money paid to suppliers through the registered repositories: supplier payments, their discounts, payments recorded
    /// with discounts and fees, debit settlements and debit refunds.
    /// </summary>
    public class SupplierPaymentRepositoryTests
    {
        /// <summary>
        /// These are the file's bills: 00000001 with 220 due, 00000002 with 208 due, and the debit
        /// note 00000003 at -22.
        /// </summary>
        private const string UnpaidBill = "8b2c3d4e-5f60-4a71-9b82-a3b4c5d6e7f8";
        private const string PartPaidBill = "8b2c3d4e-5f60-4a71-9b82-a3b4c5d6e730";
        private const string DebitNote = "8b2c3d4e-5f60-4a71-9b82-a3b4c5d6e731";
        private static readonly SupplierLink Supplier = new SupplierLink { UID = Guid.Parse("5c0f1cdd-5014-5105-ad05-4025fb605132") };
        /// <summary>
        /// Payments come from this account and refunds go to it. Its balance starts at 5000, as the
        /// 4880 after the 120 payment shows.
        /// </summary>
        private static readonly AccountLink Cheque = new AccountLink { UID = Guid.Parse("86703fd0-a593-546a-a668-2fc20f04ec33") };

        /// <summary>
        /// Resolves the operation repository registered for the request and response types and runs
        /// it on the file.
        /// </summary>
        private static TResponse Execute<TRequest, TResponse>(CompanyFileFixture file, TRequest request)
            => file.Resolve<IOperationRepository<IApiCompanyFile, TRequest, TResponse>>().Execute(file.CompanyFile, request);

        /// <summary>
        /// Read fresh on each call, so it reflects every save and delete made before it.
        /// </summary>
        private static decimal BalanceDue(CompanyFileFixture file, string bill)
            => file.Readable<Bill>().Get(file.CompanyFile, bill).BalanceDueAmount;

        private static decimal SupplierBalance(CompanyFileFixture file)
            => file.Repository4<Supplier>().Get(file.CompanyFile, Supplier.UID.ToString()).CurrentBalance;

        /// <summary>
        /// Runs the action and requires it to throw a ValidationException. It returns the error
        /// code of each validation result, so a test can look for one code among several.
        /// </summary>
        private static IEnumerable<int> Codes(Action action)
            => Assert.Throws<ValidationException>(action).ValidationResults.Select(r => r.Error.ErrorCode);

        /// <summary>
        /// PayFrom is sent as BankAccount here, but the first test reads it back as Account.
        /// </summary>
        private static SupplierPayment Payment(string bill, decimal amount) => new SupplierPayment
        {
            Supplier = Supplier, PayFrom = PayFrom.BankAccount, Account = Cheque, Date = new DateTime(2026, 9, 1),
            Lines = new List<SupplierPaymentLine> { new SupplierPaymentLine { Type = SupplierPaymentLineType.Purchase, Purchase = new PurchaseLink { UID = Guid.Parse(bill) }, AmountApplied = amount } }
        };

        /// <summary>
        /// Settles the amount from the given bill or debit note onto the unpaid bill. The line
        /// always points to 00000001.
        /// </summary>
        private static DebitSettlement Settlement(string from, decimal amount) => new DebitSettlement
        {
            Supplier = Supplier, DebitFromBill = new BillLink { UID = Guid.Parse(from) }, Date = new DateTime(2026, 9, 1),
            Lines = new List<DebitSettlementLine> { new DebitSettlementLine { Type = DebitSettlementLineType.Bill, Purchase = new PurchaseLink { UID = Guid.Parse(UnpaidBill) }, AmountApplied = amount } }
        };

        /// <summary>
        /// Refunds the amount of the given bill's debit into the cheque account.
        /// </summary>
        private static DebitRefund Refund(string bill, decimal amount) => new DebitRefund
        {
            Supplier = Supplier, Bill = new BillLink { UID = Guid.Parse(bill) }, DepositTo = DepositTo.Account, Account = Cheque,
            Date = new DateTime(2026, 9, 1), Amount = amount, PaymentMethod = "Cheque"
        };

        [Fact]
        public void PaysABillAndDeletesThePayment()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // The cast reaches GetDocument on the concrete repository, used below.
                var repository = (SupplierPaymentRepository)file.Repository4<SupplierPayment>();
                var payment = repository.SaveByUid(file.CompanyFile, Payment(UnpaidBill, 120), true);
                // The payment is numbered 102 and pays 120 on bill 00000001. Its memo is built
                // from the supplier's name.
                Assert.Equal(new object[] { "102", 120m, "00000001", "Payment; Paper Supplies Pty Ltd", PayFrom.Account }, new object[] { payment.PaymentNumber, payment.AmountPaid, payment.Lines.Single().Purchase.Number, payment.Memo, payment.PayFrom });
                // The bill has 220 - 120 = 100 still due, the supplier is owed 406 - 120 = 286,
                // and the cheque account falls from 5000 to 4880.
                Assert.Equal(new[] { 100m, 286m, 4880m }, new[] { BalanceDue(file, UnpaidBill), SupplierBalance(file), file.Repository4<Account>().Get(file.CompanyFile, Cheque.UID.ToString()).CurrentBalance });

                repository.Delete(file.CompanyFile, new OperationContext(), payment.UID.ToString());
                // The delete restores the bill's 220 and the supplier's 406. One payment is still
                // listed, and the deleted one no longer has a document.
                Assert.Equal(new[] { 220m, 406m }, new[] { BalanceDue(file, UnpaidBill), SupplierBalance(file) });
                Assert.Single(repository.GetRange(file.CompanyFile));
                Assert.Throws<ResourceNotFoundException>(() => repository.GetDocument(file.CompanyFile, payment.UID, new Uri("https://localhost/cf/Purchase/SupplierPayment/")));
            }
        }

        [Fact]
        public void RefusesAPaymentOfAnUnknownBillOfNothingOrFromNoAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<SupplierPayment>();
                // An unknown bill UID, a zero amount and a missing account each give their own
                // code. An amount of 300 exceeds the 220 due and is refused too, and none of the
                // four changes the bill's balance.
                Assert.Contains((int)ValidationErrorCodes.LinkNotFound, Codes(() => repository.SaveByUid(file.CompanyFile, Payment(Guid.NewGuid().ToString(), 10), true)));
                Assert.Contains((int)ValidationErrorCodes.ZeroOrNegativeNumberError, Codes(() => repository.SaveByUid(file.CompanyFile, Payment(UnpaidBill, 0), true)));
                var noAccount = Payment(UnpaidBill, 10);
                noAccount.Account = null;
                Assert.Contains((int)ValidationErrorCodes.BankAccountRequired, Codes(() => repository.SaveByUid(file.CompanyFile, noAccount, true)));
                Assert.Throws<ValidationException>(() => repository.SaveByUid(file.CompanyFile, Payment(UnpaidBill, 300), true));
                Assert.Equal(220, BalanceDue(file, UnpaidBill));
            }
        }

        [Fact]
        public void CalculatesTheDiscountOfPayingABillEarly()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Two requests for the part-paid bill are told apart by RequestID, and the
                // response is sorted on it before checking.
                SupplierPaymentCalculateDiscountsItem Item(int id, DateTime date) => new SupplierPaymentCalculateDiscountsItem
                {
                    RequestID = id, PaymentDate = date, Purchase = new SupplierPaymentCalculateDiscountsPurchase { UID = Guid.Parse(PartPaidBill), Type = SupplierPaymentCalculateDiscountsPurchaseType.Bill }
                };
                var items = Execute<SupplierPaymentCalculateDiscounts, SupplierPaymentCalculateDiscountsResponse>(file, new SupplierPaymentCalculateDiscounts
                {
                    Items = new[] { Item(1, new DateTime(2026, 8, 15)), Item(2, new DateTime(2026, 9, 1)) }
                }).Items.OrderBy(i => i.RequestID).ToList();

                // Paying on 2026-08-15 earns a 6.6 discount, while paying on 2026-09-01, after the
                // 2026-08-19 discount expiry, earns none. Both report the bill's 208 due and its
                // UID, and the balance is due on 2026-09-11.
                Assert.Equal(new[] { 6.6m, 0m }, items.Select(i => i.Discount));
                Assert.Equal(new[] { new DateTime(2026, 8, 19), new DateTime(2026, 9, 11) }, new[] { items[0].DiscountExpiryDate, items[0].BalanceDueDate });
                Assert.All(items, i => Assert.Equal(new object[] { 208m, Guid.Parse(PartPaidBill) }, new object[] { i.BalanceDue, i.Purchase.UID }));
            }
        }

        [Fact]
        public void RecordsAPaymentWithADiscountSettledAsADebitNote()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Paying 201.4 with the 6.6 discount worked out above clears the 208 due, since
                // 201.4 + 6.6 = 208.
                var response = Execute<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>(file, new SupplierPaymentRecordWithDiscountsAndFees
                {
                    Supplier = Supplier, PayFrom = PayFrom.Account, Account = Cheque, Date = new DateTime(2026, 8, 15),
                    Lines = new List<SupplierPaymentRecordWithDiscountsAndFeesLine>
                    {
                        new SupplierPaymentRecordWithDiscountsAndFeesLine { Type = SupplierPaymentLineType.Bill, Purchase = new PurchaseLink { UID = Guid.Parse(PartPaidBill) }, AmountApplied = 201.4m, DiscountApplied = 6.6m }
                    }
                });

                // The payment itself holds only the 201.4 actually paid.
                Assert.Equal(201.4m, file.Repository4<SupplierPayment>().Get(file.CompanyFile, response.UID.ToString()).AmountPaid);
                // The discount is recorded as a new debit settlement, found as the one other than
                // the file's DS000001. It is 6.6 against bill 00000002.
                var discount = file.Repository4<DebitSettlement>().GetRange(file.CompanyFile).Single(s => s.Number != "DS000001");
                Assert.Equal(new object[] { 6.6m, "00000002" }, new object[] { discount.DebitAmount, discount.Lines.Single().Purchase.Number });
                // The bill and the debit the settlement draws on both end at 0, and the supplier's
                // balance falls to 406 - 208 = 198.
                Assert.Equal(new[] { 0m, 0m, 198m }, new[] { BalanceDue(file, PartPaidBill), BalanceDue(file, discount.DebitFromBill.UID.ToString()), SupplierBalance(file) });
            }
        }

        [Fact]
        public void RecordsAPaymentWithTheSuppliersFinanceChargeAsABillItPays()
        {
            // Adds a CompanyDefaultAccount row with IsNeeded set. Without it, a finance charge is
            // refused, as the next test shows.
            using (var file = new CompanyFileFixture(data => ((JArray)data["CompanyDefaultAccount"]).Add(JObject.Parse("{RecordId: 40, AccountIndex: 10, AccountRecordId: 10, IsNeeded: true}")), version: 2))
            {
                var response = Execute<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>(file, new SupplierPaymentRecordWithDiscountsAndFees
                {
                    Supplier = Supplier, PayFrom = PayFrom.Account, Account = Cheque, Date = new DateTime(2026, 9, 1), FinanceCharge = 5,
                    Lines = new List<SupplierPaymentRecordWithDiscountsAndFeesLine>
                    {
                        new SupplierPaymentRecordWithDiscountsAndFeesLine { Type = SupplierPaymentLineType.Bill, Purchase = new PurchaseLink { UID = Guid.Parse(UnpaidBill) }, AmountApplied = 100 }
                    }
                });

                var payment = file.Repository4<SupplierPayment>().Get(file.CompanyFile, response.UID.ToString());
                // The finance charge becomes a second line that pays a new bill, picked out as the
                // line not on the unpaid bill.
                var charge = payment.Lines.Single(l => l.Purchase.UID != Guid.Parse(UnpaidBill));
                // The 100 on the bill plus the 5 charge make 105 paid. The charge's bill totals 5
                // and has nothing left due.
                Assert.Equal(new object[] { 105m, 5m, 0m }, new object[] { payment.AmountPaid, file.Readable<Bill>().Get(file.CompanyFile, charge.Purchase.UID.ToString()).TotalAmount, BalanceDue(file, charge.Purchase.UID.ToString()) });
            }
        }

        [Fact]
        public void RefusesADiscountOnAPartPaymentOrAFinanceChargeWithoutItsLinkedAccount()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                // Builds a request on the part-paid bill with the given amount, discount and
                // finance charge.
                SupplierPaymentRecordWithDiscountsAndFees Request(decimal amount, decimal discount, decimal financeCharge) => new SupplierPaymentRecordWithDiscountsAndFees
                {
                    Supplier = Supplier, PayFrom = PayFrom.Account, Account = Cheque, Date = new DateTime(2026, 8, 15), FinanceCharge = financeCharge,
                    Lines = new List<SupplierPaymentRecordWithDiscountsAndFeesLine>
                    {
                        new SupplierPaymentRecordWithDiscountsAndFeesLine { Type = SupplierPaymentLineType.Bill, Purchase = new PurchaseLink { UID = Guid.Parse(PartPaidBill) }, AmountApplied = amount, DiscountApplied = discount }
                    }
                };
                // 100 plus 6.6 falls short of the 208 due, so the discount is refused as being on
                // a part payment.
                Assert.Contains((int)ValidationErrorCodes.DiscountOnPartialPaymentNotSupported,
                    Codes(() => Execute<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>(file, Request(100, 6.6m, 0))));
                // A 5 finance charge is refused because this file lacks the linked-account row
                // added in the previous test. Neither refusal changes the 208 due.
                Assert.Contains((int)ValidationErrorCodes.LinkedAccountForElectronicPaymentsNotSet,
                    Codes(() => Execute<SupplierPaymentRecordWithDiscountsAndFees, SupplierPaymentRecordWithDiscountsAndFeesResponse>(file, Request(100, 0, 5))));
                Assert.Equal(208, BalanceDue(file, PartPaidBill));
            }
        }

        [Fact]
        public void SettlesADebitNoteAgainstABillAndDeletesTheSettlement()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<DebitSettlement>();
                // Settles 10 from the debit note onto bill 00000001. It takes the next number
                // after the file's DS000001.
                var settlement = repository.SaveByUid(file.CompanyFile, Settlement(DebitNote, 10), true);
                Assert.Equal(new object[] { "DS000002", 10m, "00000003", "00000001" }, new object[] { settlement.Number, settlement.DebitAmount, settlement.DebitFromBill.Number, settlement.Lines.Single().Purchase.Number });
                // The bill has 220 - 10 = 210 due and the note rises from -22 to -12. The
                // supplier's 406 is unchanged, since both sides belong to that supplier.
                Assert.Equal(new[] { 210m, -12m, 406m }, new[] { BalanceDue(file, UnpaidBill), BalanceDue(file, DebitNote), SupplierBalance(file) });

                repository.Delete(file.CompanyFile, new OperationContext(), settlement.UID.ToString());
                // Deleting the settlement puts both balances back.
                Assert.Equal(new[] { 220m, -22m }, new[] { BalanceDue(file, UnpaidBill), BalanceDue(file, DebitNote) });
            }
        }

        [Fact]
        public void RefusesADebitSettlementOfMoreThanTheDebitOrFromABillNotInDebit()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<DebitSettlement>();
                // 30 exceeds the 22 debit, the part-paid bill is not in debit, and a zero amount
                // is invalid. Each gives its own code.
                Assert.Contains((int)ValidationErrorCodes.CannotApplyMoreThanBillAmount, Codes(() => repository.SaveByUid(file.CompanyFile, Settlement(DebitNote, 30), true)));
                Assert.Contains((int)ValidationErrorCodes.BillBalanceLessThanZero, Codes(() => repository.SaveByUid(file.CompanyFile, Settlement(PartPaidBill, 10), true)));
                Assert.Contains((int)ValidationErrorCodes.InvalidAmountApplied, Codes(() => repository.SaveByUid(file.CompanyFile, Settlement(DebitNote, 0), true)));
            }
        }

        [Fact]
        public void TheDebitSettlementValidatorRefusesAPurgedLineAndAForeignDebitNote()
        {
            // The validator's rules are called directly on a built settlement, with no company
            // file.
            var settlement = Settlement(DebitNote, 10);
            settlement.Lines[0].Type = DebitSettlementLineType.None;
            // A line whose type is None fails the type rule.
            Assert.Equal((int)ValidationErrorCodes.UnsupportedSettlementType, DebitSettlementValidator.LineTypeIsBillOrOrder(settlement.Lines[0], "Lines[0]").Single().Error.ErrorCode);
            // With a lookup that answers true for every UID, the foreign-debit-note rule returns
            // one result carrying error code 70018.
            Assert.Equal(70018, DebitSettlementValidator.ForeignDebitNote(settlement, uid => true, "DebitFromBill").Single().Error.ErrorCode);
            // With the bill balance looked up as 220, the open-or-closed rule returns nothing for
            // the unchanged line.
            Assert.Empty(DebitSettlementValidator.BillStatusIsOpenOrClosed(Settlement(DebitNote, 10).Lines[0], uid => 220m, "Lines[0]"));
        }

        [Fact]
        public void ReceivesARefundOfADebitNoteAndDeletesIt()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<DebitRefund>();
                // A refund of 12 from the note's 22 debit is numbered DR000002 and keeps the
                // Cheque payment method. Its memo joins the supplier's name and the note's number.
                var refund = repository.SaveByUid(file.CompanyFile, Refund(DebitNote, 12), true);
                Assert.Equal(new object[] { "DR000002", 12m, "00000003", "Cheque", "Paper Supplies Pty Ltd: Debit from 00000003" }, new object[] { refund.Number, refund.Amount, refund.Bill.Number, refund.PaymentMethod, refund.Memo });
                // The note rises from -22 to -12 + 2 = -10, and the supplier balance goes from 406
                // to 418.
                Assert.Equal(new[] { -10m, 418m }, new[] { BalanceDue(file, DebitNote), SupplierBalance(file) });

                repository.Delete(file.CompanyFile, new OperationContext(), refund.UID.ToString());
                // Deleting the refund restores the note's -22.
                Assert.Equal(-22, BalanceDue(file, DebitNote));
            }
        }

        [Fact]
        public void RefusesARefundOfMoreThanTheDebitOrOfABillNotInDebit()
        {
            using (var file = new CompanyFileFixture(version: 2))
            {
                var repository = file.Repository4<DebitRefund>();
                // 30 exceeds the 22 available, and the unpaid bill has no debit to refund. Each
                // gives its own code.
                Assert.Contains((int)ValidationErrorCodes.CreateCreditRefundBalanceDueExceeds, Codes(() => repository.SaveByUid(file.CompanyFile, Refund(DebitNote, 30), true)));
                Assert.Contains((int)ValidationErrorCodes.DebitRefundBillNotInDebit, Codes(() => repository.SaveByUid(file.CompanyFile, Refund(UnpaidBill, 10), true)));
            }
        }
    }
}
