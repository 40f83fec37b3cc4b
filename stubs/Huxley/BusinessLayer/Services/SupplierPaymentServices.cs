// Stand-in for Huxley's supplier payment services: pay bills, settle purchase returns (debit settlements), receive refunds
// (debit refunds) and their container services. They are the customer payment services' (CustomerPaymentServices.cs)
// with bills and purchase orders in place of sales and orders. Rows:
//   BusinessEvent of a pay bill (Type 17): {RecordId, Uid, ChangeCtr, LastModified, Description (the cheque number; a blank
//                      one gets the account's next number among its payments, spend money included), DateOccurred, CardId
//                      (the supplier), AccountId (paid from), Memo, Address, DocumentActionIntended, Text01, Text02, Text03,
//                      CachedAmount (the total applied), CachedTaxAmount: 0, ForeignCurrencyId, CurrencyExchangeRate,
//                      CachedAmountForeign}
//                    of a settle purchase return (Type 27): {..., Description (next "DS" number), PurchaseEventId (the
//                      bill in debit), CardId, CategoryId, AccountId, CachedAmount (the debit applied), ForeignCurrencyId, ...}
//                    of a receive refund (Type 21): {..., Description (next "DR" number), CardId, AccountId (deposited
//                      to), PaymentMethodId, CachedAmount (the refund)}
//   BusinessEventLine  {RecordId, ChangeCtr, ParentId, Type (41 to a bill / 42 to a purchase order for a pay bill, 48 / 49
//                      for a settlement, 21 for a refund), LineNumber, PurchaseEventId or PurchaseOrderId, AccountId,
//                      Amount, AmountForeign, IsCredit}
// Saving applies the lines as the customer payments do: a pay bill or settlement line adds its amount to the bill's (or
// purchase order's) AppliedAmount, a settlement takes its total from the bill in debit's, a refund line takes its amount
// from the bill in debit's; so each bill's balance due moves, and the supplier's CardBalanceAndHistory.CurrentBalance is
// the sum of its bills' balances due. A journal transaction posts each event: a pay bill credits its account and debits
// the lines' (payables) accounts, a settlement the same way round, a refund debits its account. A pay bill container
// saves in one go a pay bill, the discounts taken (each a debit note: a bill of the discount, tax inclusive, negated, to
// the account and tax code of the first line of the bill or order discounted, settled against it) and a finance charge
// (a bill the pay bill's line with PurchaseEventId 0 pays).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class PayBillEventService : PaymentEventService<IPayBillEvent, PayBillEventObject>, IPayBillEventService
    {
        public PayBillEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override PaymentTargets Targets => PaymentTargets.Purchases;

        protected override string ObjectName => "supplier payment";

        protected override int EventType => (int)BusinessEventOfType.PaySupplier;

        protected override string NumberPrefix => string.Empty;

        protected override int LineSign => 1;

        public override IPayBillEvent GetNewItem() => new PayBillEventObject { DateOccurred = DateUtility.TodayForClient() };

        public IPayBillToPurchaseEventLine GetNewEventLine() => NewLine();

        public IPayBillToPurchaseOrderLine GetNewOrderLine() => NewLine();

        public string GetNextEventId(int accountId)
        {
            lock (Store.SyncRoot)
                return NextChequeNumber(accountId, 0);
        }

        /// <summary>The next number among the payments (pay bills and spend money) from the account, the event itself left out.</summary>
        private string NextChequeNumber(int? accountId, int id)
            => EventRows.NextNumber(Store.Rows(EntityName)
                .Where(r => (r.GetInt("Type") == EventType || r.GetInt("Type") == (int)BusinessEventOfType.Spend) && r.GetInt("AccountId") == accountId && r.GetInt("RecordId") != id)
                .Select(r => r.GetString("Description")), string.Empty, 1);

        protected override PayBillEventObject Load(JObject row)
        {
            var payment = Identify(new PayBillEventObject(), row);
            payment.EventId = row.GetString("Description");
            payment.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            payment.Memo = row.GetString("Memo");
            payment.CardId = row.GetInt("CardId");
            payment.AccountId = row.GetInt("AccountId");
            payment.Address = row.GetString("Address");
            payment.DocumentActionIntended = new DocumentActionNumber(row.GetInt("DocumentActionIntended") ?? 0);
            payment.Text01 = row.GetString("Text01");
            payment.Text02 = row.GetString("Text02");
            payment.Text03 = row.GetString("Text03");
            payment.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            payment.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            foreach (var line in LoadLines(payment.Id))
                payment.Lines.Add(line);
            return payment;
        }

        protected override void Validate(PayBillEventObject payment, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(payment.DateOccurred, payment.CardId, payment.AccountId, errors);
            ValidateNumber(payment.EventId, payment.Id, errors);
            var lines = payment.Lines.Cast<PaymentLineObject>().ToList();
            ValidateLines(lines, payment.CardId, existingRow, errors,
                ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard, ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard);
            if (lines.Any(l => (l.OrderId != null ? Rows.ById(Store, "PurchaseOrder", l.OrderId) : Rows.ById(Store, "BusinessEvent", l.EventId))?.GetInt("ForeignCurrencyId") is int currencyId && currencyId != payment.ForeignCurrencyId))
                errors.Add(ValidationCodes.PayBillEvent_AllApplicationsMustBeInTheSameCurrencyAsTheEventIfPayBillEventIsNotForTheCompanyFileCurrency, "ForeignCurrencyId", "The bills and orders paid must be in the currency of the payment.");
        }

        protected override void Write(PayBillEventObject payment, JObject row, bool isNew)
        {
            var lines = payment.Lines.Cast<PaymentLineObject>().ToList();
            if (!isNew)
                Unapply(row);
            payment.EventId = string.IsNullOrWhiteSpace(payment.EventId) ? NextChequeNumber(payment.AccountId, payment.Id) : payment.EventId.Trim();
            row.Set("Type", EventType);
            row.Set("Description", payment.EventId);
            row.Set("DateOccurred", payment.DateOccurred);
            row.Set("Memo", payment.Memo);
            row.Set("CardId", payment.CardId);
            row.Set("AccountId", payment.AccountId);
            row.Set("Address", payment.Address);
            row.Set("DocumentActionIntended", (int)payment.DocumentActionIntended);
            row.Set("Text01", payment.Text01);
            row.Set("Text02", payment.Text02);
            row.Set("Text03", payment.Text03);
            row.Set("ForeignCurrencyId", payment.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", payment.ForeignCurrencyId == null ? null : payment.CurrencyExchangeRate);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            row.Set("CachedAmountForeign", payment.ForeignCurrencyId == null ? (decimal?)null : lines.Sum(l => l.AmountForeign ?? 0m));
            WriteLines(row, lines, l => (int)(l.OrderId != null ? BusinessEventLineTypes.PurchaseOrderItem : BusinessEventLineTypes.BillLine));
            Post(row, lines, SourceJournalType.Payment, false);
        }
    }

    internal sealed class SettlePurchaseReturnEventService : PaymentEventService<ISettlePurchaseReturnEvent, SettlePurchaseReturnEventObject>, ISAPISettlePurchaseReturnEventService
    {
        private const int BillLineType = 48;
        private const int OrderLineType = 49;

        public SettlePurchaseReturnEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override PaymentTargets Targets => PaymentTargets.Purchases;

        protected override string ObjectName => "debit settlement";

        protected override int EventType => (int)BusinessEventOfType.DebitSettlement;

        protected override string NumberPrefix => "DS";

        protected override int LineSign => 1;

        protected override decimal SourceApplied(JObject row) => row.GetDecimal("CachedAmount");

        public override ISettlePurchaseReturnEvent GetNewItem() => new SettlePurchaseReturnEventObject { DateOccurred = DateUtility.TodayForClient() };

        public ISettlePurchaseReturnEvent GetNewItem(IPurchaseEvent debitBill)
            => new SettlePurchaseReturnEventObject
            {
                DateOccurred = DateUtility.TodayForClient(),
                PurchaseEventId = (debitBill ?? throw new ArgumentNullException(nameof(debitBill))).Id,
                CardId = debitBill.CardId,
                CategoryId = debitBill.CategoryId,
                AccountId = debitBill.AccountId,
                ForeignCurrencyId = debitBill.ForeignCurrencyId,
                ForeignCurrencyCode = debitBill.ForeignCurrencyCode,
                CurrencyExchangeRate = debitBill.CurrencyExchangeRate
            };

        public ISettlePurchaseReturnToPurchaseEventLine GetNewPurchaseEventLine() => NewLine();

        public ISettlePurchaseReturnToPurchaseOrderLine GetNewPurchaseOrderLine() => NewLine();

        protected override SettlePurchaseReturnEventObject Load(JObject row)
        {
            var settlement = Identify(new SettlePurchaseReturnEventObject(), row);
            settlement.EventId = row.GetString("Description");
            settlement.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            settlement.Memo = row.GetString("Memo");
            settlement.PurchaseEventId = row.GetInt("PurchaseEventId");
            settlement.CardId = row.GetInt("CardId");
            settlement.CategoryId = row.GetInt("CategoryId");
            settlement.AccountId = row.GetInt("AccountId");
            settlement.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            settlement.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            foreach (var line in LoadLines(settlement.Id))
                settlement.Lines.Add(line);
            return settlement;
        }

        protected override void Validate(SettlePurchaseReturnEventObject settlement, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(settlement.DateOccurred, settlement.CardId, settlement.AccountId, errors);
            ValidateNumber(settlement.EventId, settlement.Id, errors);
            var lines = settlement.Lines.Cast<PaymentLineObject>().ToList();
            ValidateLines(lines, settlement.CardId, existingRow, errors,
                ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard, ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard);

            var debitBill = Rows.ById(Store, "BusinessEvent", settlement.PurchaseEventId);
            if (debitBill == null || debitBill.GetInt("Type") != (int)BusinessEventOfType.Bill)
            {
                errors.Add(ValidationCodes.ReferenceNotFound, "PurchaseEventId", "The bill in debit is required.");
                return;
            }
            var debit = -(PaymentRows.BalanceDue(debitBill) - (existingRow == null ? 0m : SourceApplied(existingRow)));
            if (lines.Sum(l => l.Amount.Value) > debit)
                errors.Add(ValidationCodes.MaxSourceInvoiceAmountExceeded, "Lines", $"The debit applied is more than the debit of the bill, {debit}.");
            if (lines.Any(l => (l.OrderId != null ? Rows.ById(Store, "PurchaseOrder", l.OrderId) : Rows.ById(Store, "BusinessEvent", l.EventId))?.GetInt("ForeignCurrencyId") != debitBill.GetInt("ForeignCurrencyId")))
                errors.Add(ValidationCodes.PayBillEvent_AllApplicationsMustBeInTheSameCurrencyAsTheEventIfPayBillEventIsNotForTheCompanyFileCurrency, "ForeignCurrencyId", "The bills must be in the currency of the bill in debit.");
        }

        protected override void Write(SettlePurchaseReturnEventObject settlement, JObject row, bool isNew)
        {
            var lines = settlement.Lines.Cast<PaymentLineObject>().ToList();
            if (!isNew)
                Unapply(row);
            settlement.EventId = NumberOrNext(settlement.EventId, settlement.Id);
            row.Set("Type", EventType);
            row.Set("Description", settlement.EventId);
            row.Set("DateOccurred", settlement.DateOccurred);
            row.Set("Memo", settlement.Memo);
            row.Set("PurchaseEventId", settlement.PurchaseEventId);
            row.Set("CardId", settlement.CardId);
            row.Set("CategoryId", settlement.CategoryId);
            row.Set("AccountId", settlement.AccountId);
            row.Set("ForeignCurrencyId", settlement.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", settlement.ForeignCurrencyId == null ? null : settlement.CurrencyExchangeRate);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            WriteLines(row, lines, l => l.OrderId != null ? OrderLineType : BillLineType);
            Post(row, lines, SourceJournalType.Purchase, false);
        }
    }

    internal sealed class ReceiveRefundEventService : PaymentEventService<IReceiveRefundEvent, ReceiveRefundEventObject>, IReceiveRefundEventService
    {
        public ReceiveRefundEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override PaymentTargets Targets => PaymentTargets.Purchases;

        protected override string ObjectName => "debit refund";

        protected override int EventType => (int)BusinessEventOfType.DebitRefund;

        protected override string NumberPrefix => "DR";

        protected override int LineSign => -1;

        public override IReceiveRefundEvent GetNewItem() => new ReceiveRefundEventObject { DateOccurred = DateUtility.TodayForClient() };

        public PaymentDetailsVO GetNewPaymentDetails() => new PaymentDetailsVO();

        public IReceiveRefundEventLine GetNewEventLine() => NewLine();

        protected override ReceiveRefundEventObject Load(JObject row)
        {
            var refund = Identify(new ReceiveRefundEventObject(), row);
            refund.EventId = row.GetString("Description");
            refund.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            refund.Memo = row.GetString("Memo");
            refund.CardId = row.GetInt("CardId");
            refund.AccountId = row.GetInt("AccountId");
            refund.PaymentBankingDetails = row.GetInt("PaymentMethodId") is int methodId ? new PaymentDetailsVO { PaymentMethodId = methodId } : null;
            foreach (var line in LoadLines(refund.Id))
                refund.Lines.Add(line);
            return refund;
        }

        protected override void Validate(ReceiveRefundEventObject refund, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(refund.DateOccurred, refund.CardId, refund.AccountId, errors);
            ValidateNumber(refund.EventId, refund.Id, errors);
            var lines = refund.Lines.Cast<PaymentLineObject>().ToList();
            ValidateLines(lines, refund.CardId, existingRow, errors,
                ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard, ValidationCodes.BusinessEvent_BusinessEventCardMustMatchPayBillOrBillCard);
            if (refund.PaymentBankingDetails?.PaymentMethodId is int paymentMethodId && Rows.ById(Store, "PaymentMethod", paymentMethodId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, "PaymentMethodId", $"There is no payment method {paymentMethodId}.");
            foreach (var line in lines)
            {
                var bill = Rows.ById(Store, "BusinessEvent", line.EventId);
                var debit = bill == null ? 0m : -(PaymentRows.BalanceDue(bill) - AppliedBy(existingRow, line));
                if (bill != null && line.Amount.Value > debit)
                    errors.Add(ValidationCodes.AllowableAmountIsExceeded, "Amount", $"{line.Amount.Value} is more than the debit of the bill, {debit}.");
            }
        }

        protected override void Write(ReceiveRefundEventObject refund, JObject row, bool isNew)
        {
            var lines = refund.Lines.Cast<PaymentLineObject>().ToList();
            if (!isNew)
                Unapply(row);
            refund.EventId = NumberOrNext(refund.EventId, refund.Id);
            row.Set("Type", EventType);
            row.Set("Description", refund.EventId);
            row.Set("DateOccurred", refund.DateOccurred);
            row.Set("Memo", refund.Memo);
            row.Set("CardId", refund.CardId);
            row.Set("AccountId", refund.AccountId);
            row.Set("PaymentMethodId", refund.PaymentBankingDetails?.PaymentMethodId);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            WriteLines(row, lines, l => EventType);
            Post(row, lines, SourceJournalType.Receipt, true);
        }
    }

    internal sealed class PayBillContainerService : IPayBillContainerService
    {
        private readonly CompanyFile _companyFile;

        public PayBillContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public object Update(IPayBillContainer container)
        {
            ProcessContainerPayBill(container, out var result);
            return result;
        }

        public void ProcessContainerPayBill(IPayBillContainer container, out IPayBillContainer result)
        {
            var payment = container?.PayBill ?? throw new ArgumentException("The container has no pay bill.", nameof(container));
            result = PaymentRows.Atomically(_companyFile.Store, () =>
            {
                var bills = new PurchaseEventService(_companyFile);
                foreach (var discount in container.DiscountList ?? new Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>>())
                    SettleDiscount(bills, container, payment, discount.Key, discount.Value.Key, discount.Value.Value);

                if (container.isFinanceChargeRequired)
                {
                    var charge = (PurchaseEventObject)bills.GetNewItem();
                    charge.CardId = payment.CardId;
                    charge.DateOccurred = container.DateOccured;
                    charge.Memo = container.Memo;
                    var line = bills.GetNewLine();
                    line.AccountId = container.LineAccountId;
                    line.Description = container.Memo;
                    line.Amount.Value = container.LineAmount;
                    charge.Lines.Add(line);
                    SetProperty(charge, container.CreatedByScreen);
                    SetProperty(charge, container.IsTaxInclusiveOnScreen);
                    var saved = bills.InsertItem(charge);
                    foreach (var paid in payment.Lines.OfType<IPayBillToPurchaseEventLine>().Where(l => l.PurchaseEventId == 0))
                        paid.PurchaseEventId = saved.Id;
                }

                return (IPayBillContainer)new PayBillContainer { PayBill = new PayBillEventService(_companyFile).InsertItem(payment) };
            });
        }

        /// <summary>Saves a debit note of the discount (tax inclusive) for the supplier and settles it against the bill or order.</summary>
        private void SettleDiscount(PurchaseEventService bills, IPayBillContainer container, IPayBillEvent payment, int purchaseId, decimal discount, PurchaseRegisterType type)
        {
            var purchase = (PurchaseObjectBase)(type == PurchaseRegisterType.PurchaseOrder
                ? (object)new PurchaseOrderService(_companyFile).GetItemById(purchaseId)
                : bills.GetItemById(purchaseId))
                ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no {(type == PurchaseRegisterType.PurchaseOrder ? "purchase order" : "bill")} {purchaseId} to take a discount on.");
            var taxed = purchase.FinancialLines.FirstOrDefault(l => l.TaxTransaction?.TaxCodeId != null) ?? purchase.FinancialLines.FirstOrDefault();

            var note = (PurchaseEventObject)bills.GetNewItem();
            note.CardId = payment.CardId;
            note.DateOccurred = container.DateOccured == default(DateTime) ? payment.DateOccurred : container.DateOccured;
            note.Memo = "Discount; " + (container.CardName ?? purchase.EventId);
            note.ForeignCurrencyId = purchase.ForeignCurrencyId;
            note.ForeignCurrencyCode = purchase.ForeignCurrencyCode;
            note.CurrencyExchangeRate = purchase.CurrencyExchangeRate;
            var line = bills.GetNewLine();
            line.AccountId = taxed?.AccountId;
            line.Description = "Discount on " + purchase.EventId;
            note.Lines.Add(line);
            var taxCode = taxed?.TaxTransaction?.TaxCodeId is int taxCodeId ? new TaxCodeService(_companyFile).GetItemById(taxCodeId) : null;
            bills.SetTaxLocally(note, 0, taxCode, -discount, null);
            SetProperty(note, container.DiscountCreatedByScreen);
            SetProperty(note, container.IsTaxInclusiveOnScreen);
            var debitNote = bills.InsertItem(note);

            var settlements = new SettlePurchaseReturnEventService(_companyFile);
            var settlement = settlements.GetNewItem(debitNote);
            settlement.DateOccurred = debitNote.DateOccurred;
            settlement.Memo = $"{container.CardName}: Debit from {debitNote.EventId}";
            var settled = settlements.NewLine();
            settled.AccountId = debitNote.AccountId;
            settled.Amount.Value = discount;
            if (type == PurchaseRegisterType.PurchaseOrder)
                settled.PurchaseOrderId = purchaseId;
            else
                settled.PurchaseEventId = purchaseId;
            settlement.Lines.Add(settled);
            settlements.InsertItem(settlement);
        }

        private static void SetProperty(PurchaseEventObject bill, KeyValuePair<string, PropertyObject> property)
        {
            if (property.Key != null)
                bill.Properties[property.Key] = property.Value;
        }
    }

    internal sealed class ApplyToPurchaseContainerService : IApplyToPurchaseContainerService
    {
        private readonly SettlePurchaseReturnEventService _settlements;

        public ApplyToPurchaseContainerService(CompanyFile companyFile)
        {
            _settlements = new SettlePurchaseReturnEventService(companyFile);
        }

        public void ProcessContainerApplyToPurchase(IApplyToPurchaseContainer container, out IApplyToPurchaseContainer result)
            => result = new ApplyToPurchaseContainer
            {
                SettleEvent = _settlements.InsertItem(container?.SettleEvent ?? throw new ArgumentException("The container has no settlement.", nameof(container)))
            };
    }
}
