// Stand-in for Huxley's customer payment services: receive payments, settle sale returns (credit settlements), pay refunds
// (credit refunds), their container services, the bank deposit of undeposited funds, and the BAS link options. Rows:
//   BusinessEvent of a receive payment (Type 3): {RecordId, Uid, ChangeCtr, LastModified, Description (the receipt
//                      number; a blank one gets the next "CR" number), DateOccurred, CardId, AccountId (deposited to), Memo,
//                      CachedAmount (the total applied), CachedTaxAmount: 0, TransactionUid, TransactionSource,
//                      PaymentMethodId, ForeignCurrencyId, CurrencyExchangeRate, CachedAmountForeign}
//                    of a settle sale return (Type 26): {..., Description (next "CS" number), SaleEventId (the credit
//                      sale), CardId, CategoryId, AccountId, CachedAmount (the credit applied), ForeignCurrencyId, ...}
//                    of a pay refund (Type 8): {..., Description (next "RF" number), CardId, AccountId (paid from),
//                      Address, TransactionUid, TransactionSource, ChequeAlreadyPrinted, DocumentActionIntended,
//                      CachedAmount (the total refunded)}
//   BusinessEventLine  {RecordId, ChangeCtr, ParentId, Type (43 to a sale / 44 to an order for a payment, 45 / 46 for a
//                      settlement, 8 for a refund), LineNumber, SaleEventId or SaleOrderId, AccountId, Amount,
//                      AmountForeign, Description, IsCredit}
// Saving applies the lines: a payment or settlement line adds its amount to the sale's (or order's) AppliedAmount (and
// AppliedAmountForeign), a settlement takes its total from the credit sale's AppliedAmount, a refund line takes its
// amount from the credit sale's; so each sale's balance due, (CachedAmount + CachedTaxAmount) - (AppliedAmount -
// AllocatedAmount), moves. Each card's CardBalanceAndHistory.CurrentBalance is then the sum of its sales' (or, for a
// supplier, its bills') balances due. The supplier payment services (SupplierPaymentServices.cs) share these parts.
// Deleting (or changing) an event applies its old lines back. A journal transaction posts each event (see EventRows.cs):
// the event's account takes the total (debited for a payment or settlement, credited for a refund), each line's account
// the line's amount the other way. A payment or refund already taken to the bank (a deposit line's DepositedEventId)
// cannot be deleted.
// The containers save in one go (the rows are put back when a part fails): a receive payment with its discounts (credit
// sales settled against the sale or order each is given on), finance charge (a sale the payment's line with SaleEventId
// 0 pays), surcharge (a cash receipt) and merchant fees (a cash payment), the last two with PaymentEventId: the payment
// (a number given to either is a suffix of the payment's number, e.g. "CR000002F");
// a refund with the reversals of the payment's cash receipts and payments (PaymentEventId: the refund); a bank deposit:
// a cash receipt into the bank whose lines carry DepositedEventId.
//   BASLinkOption      {GSTReportingFreq} (one row, read; none: not set)
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    /// <summary>
    /// What a payment event's lines pay: sales (BusinessEvent rows of type 6) and SaleOrder rows of a customer, or bills
    /// (type 7) and PurchaseOrder rows of a supplier; EventField and OrderField are the line fields that name them.
    /// </summary>
    internal sealed class PaymentTargets
    {
        public static readonly PaymentTargets Sales = new PaymentTargets(BusinessEventOfType.Invoice, "sale", "SaleEventId", "SaleOrder", "SaleOrderId", API.Enums.CardType.Customer);

        public static readonly PaymentTargets Purchases = new PaymentTargets(BusinessEventOfType.Bill, "bill", "PurchaseEventId", "PurchaseOrder", "PurchaseOrderId", API.Enums.CardType.Supplier);

        private PaymentTargets(BusinessEventOfType eventType, string eventName, string eventField, string orderEntity, string orderField, API.Enums.CardType cardType)
        {
            EventType = (int)eventType;
            EventName = eventName;
            EventField = eventField;
            OrderEntity = orderEntity;
            OrderField = orderField;
            CardType = cardType;
        }

        public int EventType { get; }

        public string EventName { get; }

        public string EventField { get; }

        public string OrderEntity { get; }

        public string OrderField { get; }

        public API.Enums.CardType CardType { get; }

        public string CardName => CardType.ToString().ToLowerInvariant();
    }

    /// <summary>What the payment events share: their lines, how they apply to sales and orders (or bills and purchase orders), and their posting.</summary>
    internal abstract class PaymentEventService<T, TObject> : BusinessObjectService<T, TObject>
        where T : class
        where TObject : BusinessObjectBase, T
    {
        protected PaymentEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        /// <summary>What the lines pay: sales and sale orders unless a service says otherwise.</summary>
        protected virtual PaymentTargets Targets => PaymentTargets.Sales;

        protected abstract int EventType { get; }

        /// <summary>The prefix of the numbers the events get.</summary>
        protected abstract string NumberPrefix { get; }

        /// <summary>+1 when a line's amount is paid to its sale (applied), -1 when taken from it.</summary>
        protected abstract int LineSign { get; }

        /// <summary>The amount the event takes from (or adds to, with LineSign) the sale it comes from; 0 for none.</summary>
        protected virtual decimal SourceApplied(JObject row) => 0m;

        protected override string EntityName => "BusinessEvent";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == EventType);

        public PaymentLineObject NewLine() => new PaymentLineObject();

        public IEnumerable<T> GetMultipleItemsById(IEnumerable<int> ids)
            => (ids ?? Enumerable.Empty<int>()).Distinct().Select(GetItemById).Where(e => e != null).ToList();

        public string GetNextEventId()
        {
            lock (Store.SyncRoot)
                return EventRows.NextNumber(ObjectRows.Select(r => r.GetString("Description")), NumberPrefix, 6);
        }

        protected List<PaymentLineObject> LoadLines(int eventId)
            => Rows.Where(Store, "BusinessEventLine", "ParentId", eventId)
                .OrderBy(r => r.GetInt("LineNumber") ?? 0)
                .Select(r =>
                {
                    var line = new PaymentLineObject
                    {
                        Id = r.GetInt("RecordId") ?? 0,
                        ChangeCtr = r.GetBytes("ChangeCtr"),
                        AccountId = r.GetInt("AccountId"),
                        Description = r.GetString("Description"),
                        EventId = r.GetInt(Targets.EventField),
                        OrderId = r.GetInt(Targets.OrderField),
                        AmountForeign = EventRows.NullableDecimal(r, "AmountForeign")
                    };
                    line.Amount.Value = r.GetDecimal("Amount");
                    return line;
                })
                .ToList();

        /// <summary>Checks the lines: each names a sale or order of the card that the amount does not overpay.</summary>
        protected void ValidateLines(IEnumerable<PaymentLineObject> lines, int? cardId, JObject existingRow, ValidationErrors errors,
            ValidationCodes saleCustomerMismatch, ValidationCodes orderCustomerMismatch)
        {
            var list = lines.ToList();
            if (list.Count == 0)
                errors.Add(ValidationCodes.JournalHasNoLines, "Lines", $"A {ObjectName} needs lines.");
            foreach (var line in list)
            {
                var isOrder = line.OrderId != null;
                var target = isOrder ? Rows.ById(Store, Targets.OrderEntity, line.OrderId) : Rows.ById(Store, "BusinessEvent", line.EventId);
                if (target == null || (!isOrder && target.GetInt("Type") != Targets.EventType))
                {
                    errors.Add(ValidationCodes.ReferenceNotFound, isOrder ? Targets.OrderField : Targets.EventField, $"There is no {(isOrder ? "order" : Targets.EventName)} {(isOrder ? line.OrderId : line.EventId)}.");
                    continue;
                }
                if (target.GetInt("CardId") != cardId)
                    errors.Add(isOrder ? orderCustomerMismatch : saleCustomerMismatch, "CardId", $"The {Targets.CardName} does not match the {Targets.CardName} of the {(isOrder ? "order" : Targets.EventName)}.");
                if (line.AccountId == null || Rows.ById(Store, "Account", line.AccountId) == null)
                    errors.Add(ValidationCodes.ValueRequired, "AccountId", "Each line needs an account (the linked receivables, payables or deposits account).");
                var balance = PaymentRows.BalanceDue(target) + LineSign * AppliedBy(existingRow, line);
                if (LineSign > 0 && line.Amount.Value > balance)
                    errors.Add(ValidationCodes.ValueOutOfRange, "Amount", $"{line.Amount.Value} is more than the balance due, {balance}.");
                if (line.Amount.Value < 0m)
                    errors.Add(ValidationCodes.ValueOutOfRange, "Amount", "An amount applied cannot be negative.");
            }
        }

        /// <summary>The amount the saved event (its row; null for a new one) applies to the line's sale or order.</summary>
        protected decimal AppliedBy(JObject existingRow, PaymentLineObject line)
            => existingRow == null ? 0m : LoadLines(existingRow.GetInt("RecordId").Value)
                .Where(l => l.EventId == line.EventId && l.OrderId == line.OrderId)
                .Sum(l => l.Amount.Value);

        /// <summary>Writes the lines and applies them (and the source sale's amount); the old ones are to be applied back first.</summary>
        protected void WriteLines(JObject row, IEnumerable<PaymentLineObject> lines, Func<PaymentLineObject, int> typeOf)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);

            var lineNumber = 0;
            foreach (var line in lines)
            {
                var lineRow = Rows.New(Store, "BusinessEventLine");
                line.Id = lineRow.GetInt("RecordId").Value;
                lineRow.Set("ParentId", id);
                lineRow.Set("Type", typeOf(line));
                lineRow.Set("LineNumber", ++lineNumber);
                lineRow.Set(Targets.EventField, line.EventId);
                lineRow.Set(Targets.OrderField, line.OrderId);
                lineRow.Set("AccountId", line.AccountId);
                lineRow.Set("Description", line.Description);
                lineRow.Set("Amount", line.Amount.Value);
                lineRow.Set("AmountForeign", line.AmountForeign);
                lineRow.Set("IsCredit", LineSign > 0);
                PaymentRows.Apply(Store, line.OrderId != null ? Targets.OrderEntity : "BusinessEvent", line.OrderId ?? line.EventId, LineSign * line.Amount.Value, LineSign * line.AmountForeign);
            }
            PaymentRows.Apply(Store, "BusinessEvent", row.GetInt(Targets.EventField), -SourceApplied(row), null);
            PaymentRows.RefreshCardBalance(Store, row.GetInt("CardId"));
        }

        /// <summary>Posts the event: its account takes the total (debited when debitAccount), the lines' accounts each line.</summary>
        protected void Post(JObject row, IEnumerable<PaymentLineObject> lines, SourceJournalType journalType, bool debitAccount)
        {
            var list = lines.ToList();
            var id = row.GetInt("RecordId").Value;
            var transactionId = EventRows.NewJournalTransaction(Store, journalType, row.GetDate("DateOccurred").Value, row.GetString("Memo"), id);
            EventRows.AddJournalLine(Store, transactionId, row.GetInt("AccountId"), null, list.Sum(l => l.Amount.Value), !debitAccount, row.GetString("Memo"));
            foreach (var line in list)
                EventRows.AddJournalLine(Store, transactionId, line.AccountId, null, line.Amount.Value, debitAccount, line.Description);
        }

        protected override void ValidateDelete(JObject row, ValidationErrors errors)
        {
            if (Store.Rows("BusinessEventLine").Any(l => l.GetInt("DepositedEventId") == row.GetInt("RecordId")))
                errors.Add(ValidationCodes.RecordInUse, "Id", $"{ObjectName} {row.GetString("Description")} has been deposited and cannot be deleted.");
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            Unapply(row);
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
            PaymentRows.RefreshCardBalance(Store, row.GetInt("CardId"), id);
        }

        /// <summary>Applies the saved event's lines (and source sale's amount) back.</summary>
        protected void Unapply(JObject row)
        {
            foreach (var line in LoadLines(row.GetInt("RecordId").Value))
                PaymentRows.Apply(Store, line.OrderId != null ? Targets.OrderEntity : "BusinessEvent", line.OrderId ?? line.EventId, -LineSign * line.Amount.Value, -LineSign * line.AmountForeign);
            PaymentRows.Apply(Store, "BusinessEvent", row.GetInt(Targets.EventField), SourceApplied(row), null);
        }

        protected string NumberOrNext(string number, int id)
            => string.IsNullOrWhiteSpace(number)
                ? EventRows.NextNumber(ObjectRows.Where(r => r.GetInt("RecordId") != id).Select(r => r.GetString("Description")), NumberPrefix, 6)
                : number.Trim();

        protected void ValidateNumber(string number, int id, ValidationErrors errors)
        {
            if (!string.IsNullOrWhiteSpace(number)
                && ObjectRows.Any(r => r.GetInt("RecordId") != id && string.Equals(r.GetString("Description"), number.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, "EventId", $"Another {ObjectName} has the number {number}.");
        }

        protected void ValidateHeader(DateTime date, int? cardId, int? accountId, ValidationErrors errors)
        {
            if (date == default(DateTime))
                errors.Add(ValidationCodes.VALIDATION_INVOICE_DATE_CANNOT_BE_EMPTY, "DateOccurred", "The date is required.");
            if (Rows.ById(Store, "Card", cardId) is JObject card)
            {
                if (card.GetInt("CardType") != (int)Targets.CardType)
                    errors.Add(ValidationCodes.ValueOutOfRange, "CardId", $"Card {cardId} is not a {Targets.CardName}.");
            }
            else
                errors.Add(cardId == null ? ValidationCodes.ValueRequired : ValidationCodes.ReferenceNotFound, "CardId", $"The {Targets.CardName} is required.");
            if (accountId == null || Rows.ById(Store, "Account", accountId) == null)
                errors.Add(accountId == null ? ValidationCodes.ValueRequired : ValidationCodes.ReferenceNotFound, "AccountId", "The account is required.");
        }
    }

    internal sealed class ReceivePaymentEventService : PaymentEventService<IReceivePaymentEvent, ReceivePaymentEventObject>, ISAPIReceivePaymentEventService
    {
        public ReceivePaymentEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "customer payment";

        protected override int EventType => (int)BusinessEventOfType.ReceivePayment;

        protected override string NumberPrefix => "CR";

        protected override int LineSign => 1;

        public override IReceivePaymentEvent GetNewItem() => new ReceivePaymentEventObject { DateOccurred = DateUtility.TodayForClient() };

        public IReceivePaymentToSaleEventLine GetNewSaleEventLine() => NewLine();

        public IReceivePaymentToSaleOrderLine GetNewSaleOrderLine() => NewLine();

        protected override ReceivePaymentEventObject Load(JObject row)
        {
            var payment = Identify(new ReceivePaymentEventObject(), row);
            payment.EventId = row.GetString("Description");
            payment.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            payment.Memo = row.GetString("Memo");
            payment.CardId = row.GetInt("CardId");
            payment.AccountId = row.GetInt("AccountId");
            payment.TransactionUID = row.GetGuid("TransactionUid");
            payment.PaymentSource = (TransactionSourceOption?)row.GetInt("TransactionSource");
            payment.PaymentBankingDetails = row.GetInt("PaymentMethodId") is int methodId ? new PaymentDetailsVO { PaymentMethodId = methodId } : null;
            payment.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            payment.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            foreach (var line in LoadLines(payment.Id))
                payment.Lines.Add(line);
            return payment;
        }

        protected override void Validate(ReceivePaymentEventObject payment, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(payment.DateOccurred, payment.CardId, payment.AccountId, errors);
            ValidateNumber(payment.EventId, payment.Id, errors);
            ValidateLines(payment.Lines.OfType<PaymentLineObject>(), payment.CardId, existingRow, errors,
                ValidationCodes.ERROR_RecievePaymentSaleEventCustomerMismatch, ValidationCodes.ERROR_RecievePaymentSaleOrderCustomerMismatch);
        }

        protected override void Write(ReceivePaymentEventObject payment, JObject row, bool isNew)
        {
            var lines = payment.Lines.Cast<PaymentLineObject>().ToList();
            if (!isNew)
                Unapply(row);
            payment.EventId = NumberOrNext(payment.EventId, payment.Id);
            row.Set("Type", EventType);
            row.Set("Description", payment.EventId);
            row.Set("DateOccurred", payment.DateOccurred);
            row.Set("Memo", payment.Memo);
            row.Set("CardId", payment.CardId);
            row.Set("AccountId", payment.AccountId);
            row.Set("TransactionUid", payment.TransactionUID);
            row.Set("TransactionSource", (int?)payment.PaymentSource);
            row.Set("PaymentMethodId", payment.PaymentBankingDetails?.PaymentMethodId);
            row.Set("ForeignCurrencyId", payment.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", payment.ForeignCurrencyId == null ? null : payment.CurrencyExchangeRate);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            row.Set("CachedAmountForeign", payment.ForeignCurrencyId == null ? (decimal?)null : lines.Sum(l => l.AmountForeign ?? 0m));
            WriteLines(row, lines, l => (int)(l.SaleOrderId != null ? CustomerPaymentItemType.SaleOrder : CustomerPaymentItemType.SaleEvent));
            Post(row, lines, SourceJournalType.Receipt, true);
        }
    }

    internal sealed class SettleSaleReturnEventService : PaymentEventService<ISettleSaleReturnEvent, SettleSaleReturnEventObject>, ISettleSaleReturnEventService
    {
        public SettleSaleReturnEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "credit settlement";

        protected override int EventType => (int)BusinessEventOfType.CreditSettlement;

        protected override string NumberPrefix => "CS";

        protected override int LineSign => 1;

        protected override decimal SourceApplied(JObject row) => row.GetDecimal("CachedAmount");

        public override ISettleSaleReturnEvent GetNewItem() => new SettleSaleReturnEventObject { DateOccurred = DateUtility.TodayForClient() };

        public ISettleSaleReturnEvent GetNewItem(ISaleEvent creditSale)
            => new SettleSaleReturnEventObject
            {
                DateOccurred = DateUtility.TodayForClient(),
                SaleEventId = (creditSale ?? throw new ArgumentNullException(nameof(creditSale))).Id,
                CardId = creditSale.CardId,
                AccountId = creditSale.AccountId
            };

        public ISettleSaleReturnToSaleEventLine GetNewSaleEventLine() => NewLine();

        public ISettleSaleReturnToSaleOrderLine GetNewSaleOrderLine() => NewLine();

        protected override SettleSaleReturnEventObject Load(JObject row)
        {
            var settlement = Identify(new SettleSaleReturnEventObject(), row);
            settlement.EventId = row.GetString("Description");
            settlement.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            settlement.Memo = row.GetString("Memo");
            settlement.SaleEventId = row.GetInt("SaleEventId");
            settlement.CardId = row.GetInt("CardId");
            settlement.CategoryId = row.GetInt("CategoryId");
            settlement.AccountId = row.GetInt("AccountId");
            settlement.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            settlement.CurrencyExchangeRate = EventRows.NullableDecimal(row, "CurrencyExchangeRate");
            foreach (var line in LoadLines(settlement.Id))
                settlement.Lines.Add(line);
            return settlement;
        }

        protected override void Validate(SettleSaleReturnEventObject settlement, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(settlement.DateOccurred, settlement.CardId, settlement.AccountId, errors);
            ValidateNumber(settlement.EventId, settlement.Id, errors);
            var lines = settlement.Lines.Cast<PaymentLineObject>().ToList();
            ValidateLines(lines, settlement.CardId, existingRow, errors,
                ValidationCodes.ERROR_RecievePaymentSaleEventCustomerMismatch, ValidationCodes.ERROR_RecievePaymentSaleOrderCustomerMismatch);

            var creditSale = Rows.ById(Store, "BusinessEvent", settlement.SaleEventId);
            if (creditSale == null)
            {
                errors.Add(ValidationCodes.ReferenceNotFound, "SaleEventId", "The credit sale is required.");
                return;
            }
            var credit = -(PaymentRows.BalanceDue(creditSale) - (existingRow == null ? 0m : SourceApplied(existingRow)));
            if (lines.Sum(l => l.Amount.Value) > credit)
                errors.Add(ValidationCodes.MaxSourceInvoiceAmountExceeded, "Lines", $"The credit applied is more than the credit of the sale, {credit}.");
            if (lines.Any(l => (l.SaleOrderId != null ? Rows.ById(Store, "SaleOrder", l.SaleOrderId) : Rows.ById(Store, "BusinessEvent", l.SaleEventId))?.GetInt("ForeignCurrencyId") != creditSale.GetInt("ForeignCurrencyId")))
                errors.Add(ValidationCodes.CannotSettleForeignInvoicesInCurrenciesDifferentToCreditInvoice, "ForeignCurrencyId", "The sales must be in the currency of the credit sale.");
        }

        protected override void Write(SettleSaleReturnEventObject settlement, JObject row, bool isNew)
        {
            var lines = settlement.Lines.Cast<PaymentLineObject>().ToList();
            if (!isNew)
                Unapply(row);
            settlement.EventId = NumberOrNext(settlement.EventId, settlement.Id);
            row.Set("Type", EventType);
            row.Set("Description", settlement.EventId);
            row.Set("DateOccurred", settlement.DateOccurred);
            row.Set("Memo", settlement.Memo);
            row.Set("SaleEventId", settlement.SaleEventId);
            row.Set("CardId", settlement.CardId);
            row.Set("CategoryId", settlement.CategoryId);
            row.Set("AccountId", settlement.AccountId);
            row.Set("ForeignCurrencyId", settlement.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", settlement.ForeignCurrencyId == null ? null : settlement.CurrencyExchangeRate);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            WriteLines(row, lines, l => (int)(l.SaleOrderId != null ? HuxleyCreditSettlementLineType.Order : HuxleyCreditSettlementLineType.Invoice));
            Post(row, lines, SourceJournalType.Sale, true);
        }
    }

    internal sealed class PayRefundEventService : PaymentEventService<IPayRefundEvent, PayRefundEventObject>, ISAPIPayRefundEventService
    {
        public PayRefundEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "customer refund";

        protected override int EventType => (int)BusinessEventOfType.CustomerRefund;

        protected override string NumberPrefix => "RF";

        protected override int LineSign => -1;

        public override IPayRefundEvent GetNewItem() => new PayRefundEventObject { DateOccurred = DateUtility.TodayForClient() };

        public IPayRefundForSaleEventLine GetNewLine() => NewLine();

        protected override PayRefundEventObject Load(JObject row)
        {
            var refund = Identify(new PayRefundEventObject(), row);
            refund.EventId = row.GetString("Description");
            refund.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            refund.Memo = row.GetString("Memo");
            refund.CardId = row.GetInt("CardId");
            refund.AccountId = row.GetInt("AccountId");
            refund.Address = row.GetString("Address");
            refund.TransactionUID = row.GetGuid("TransactionUid");
            refund.ChequeAlreadyPrinted = row.GetBool("ChequeAlreadyPrinted");
            refund.DocumentActionIntended = (DocumentAction)(row.GetInt("DocumentActionIntended") ?? (int)DocumentAction.Print);
            refund.RefundSource = (TransactionSourceOption?)row.GetInt("TransactionSource");
            foreach (var line in LoadLines(refund.Id))
                refund.Lines.Add(line);
            return refund;
        }

        protected override void Validate(PayRefundEventObject refund, JObject existingRow, ValidationErrors errors)
        {
            ValidateHeader(refund.DateOccurred, refund.CardId, refund.AccountId, errors);
            ValidateNumber(refund.EventId, refund.Id, errors);
            var lines = refund.Lines.Cast<PaymentLineObject>().ToList();
            ValidateLines(lines, refund.CardId, existingRow, errors,
                ValidationCodes.ERROR_RecievePaymentSaleEventCustomerMismatch, ValidationCodes.ERROR_RecievePaymentSaleOrderCustomerMismatch);
            foreach (var line in lines)
            {
                var sale = Rows.ById(Store, "BusinessEvent", line.SaleEventId);
                var credit = sale == null ? 0m : -(PaymentRows.BalanceDue(sale) - AppliedBy(existingRow, line));
                if (sale != null && line.Amount.Value > credit)
                    errors.Add(ValidationCodes.AllowableAmountIsExceeded, "Amount", $"{line.Amount.Value} is more than the credit of the sale, {credit}.");
            }
        }

        protected override void Write(PayRefundEventObject refund, JObject row, bool isNew)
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
            row.Set("Address", refund.Address);
            row.Set("TransactionUid", refund.TransactionUID);
            row.Set("TransactionSource", (int?)refund.RefundSource);
            row.Set("ChequeAlreadyPrinted", refund.ChequeAlreadyPrinted);
            row.Set("DocumentActionIntended", (int)refund.DocumentActionIntended);
            row.Set("CachedAmount", lines.Sum(l => l.Amount.Value));
            row.Set("CachedTaxAmount", 0m);
            WriteLines(row, lines, l => EventType);
            Post(row, lines, SourceJournalType.Payment, false);
        }
    }

    /// <summary>Reading and moving what sales and orders have had applied, and the cards' balances.</summary>
    internal static class PaymentRows
    {
        public static decimal BalanceDue(JObject sale)
            => sale.GetDecimal("CachedAmount") + sale.GetDecimal("CachedTaxAmount") - (sale.GetDecimal("AppliedAmount") - sale.GetDecimal("AllocatedAmount"));

        public static void Apply(CompanyFileStore store, string entity, int? recordId, decimal amount, decimal? amountForeign)
        {
            var row = Rows.ById(store, entity, recordId);
            if (row == null || (amount == 0m && amountForeign.GetValueOrDefault() == 0m))
                return;
            row.Set("AppliedAmount", row.GetDecimal("AppliedAmount") + amount);
            if (row.GetInt("ForeignCurrencyId") != null && amountForeign != null)
                row.Set("AppliedAmountForeign", row.GetDecimal("AppliedAmountForeign") + amountForeign.Value);
            row.Set("ChangeCtr", ChangeCounters.Next());
        }

        /// <summary>Sets the card's current balance to the sum of the balances due of its sales or bills (leaving out the event being deleted).</summary>
        public static void RefreshCardBalance(CompanyFileStore store, int? cardId, int? deletedId = null)
        {
            var balance = Rows.Where(store, "CardBalanceAndHistory", "CardId", cardId ?? 0).FirstOrDefault();
            if (balance == null)
                return;
            balance.Set("CurrentBalance", store.Rows("BusinessEvent")
                .Where(r => (r.GetInt("Type") == (int)BusinessEventOfType.Invoice || r.GetInt("Type") == (int)BusinessEventOfType.Bill) && r.GetInt("CardId") == cardId && r.GetInt("RecordId") != deletedId)
                .Sum(BalanceDue));
        }

        /// <summary>Does the work; when it fails, puts the company file's rows back as they were.</summary>
        public static T Atomically<T>(CompanyFileStore store, Func<T> work)
        {
            lock (store.SyncRoot)
            {
                var before = store.Snapshot();
                try
                {
                    return work();
                }
                catch
                {
                    store.Restore(before);
                    throw;
                }
            }
        }

        /// <summary>Marks the saved cash receipt or payment as recorded with the payment or refund (its PaymentEventId).</summary>
        public static T RecordedWith<T>(CompanyFileStore store, T saved, int paymentId) where T : IBaseTransferEvent
        {
            Rows.ById(store, "BusinessEvent", saved.Id).Set("PaymentEventId", paymentId);
            store.Save();
            return saved;
        }
    }

    internal sealed class ReceivePaymentContainerService : IReceivePaymentContainerService
    {
        private readonly CompanyFile _companyFile;

        public ReceivePaymentContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public void ProcessContainerRecPayment(IReceivePaymentContainer container, out IReceivePaymentContainerResult result)
        {
            var payment = container?.ReceivePayment ?? throw new ArgumentException("The container has no payment.", nameof(container));
            result = PaymentRows.Atomically(_companyFile.Store, () =>
            {
                var sales = new SaleEventService(_companyFile);
                var toPrint = new List<int>();
                foreach (var discount in container.SaleDiscount ?? new Dictionary<ISaleEvent, KeyValuePair<int, bool>>())
                {
                    discount.Key.CardId = discount.Key.CardId ?? payment.CardId;
                    var credit = sales.InsertItem(discount.Key);
                    var settlements = new SettleSaleReturnEventService(_companyFile);
                    var settlement = settlements.GetNewItem(credit);
                    settlement.DateOccurred = credit.DateOccurred;
                    settlement.Memo = string.Format(container.SettleMemoText ?? "{0}: Credit from {1}", container.CardName, credit.EventId);
                    var line = settlements.NewLine();
                    line.AccountId = credit.AccountId;
                    line.Amount.Value = -(credit.Lines.OfType<ISaleEventFinancialLine>().Sum(l => l.Amount.Value + (l.TaxTransaction?.EffectiveTaxAmount.Value ?? 0m)));
                    if (discount.Value.Value)
                        line.SaleOrderId = discount.Value.Key;
                    else
                        line.SaleEventId = discount.Value.Key;
                    settlement.Lines.Add(line);
                    settlements.InsertItem(settlement);
                    toPrint.Add(credit.Id);
                }

                if (container.financeCharge != null)
                {
                    if (container.financeCharge.Lines.OfType<ISaleEventFinancialLine>().Any(l => l.AccountId == null))
                    {
                        var errors = new ValidationErrors(container.financeCharge);
                        errors.Add(ValidationCodes.ERROR_ReceivePaymentFisExpensesAccountNotSet, "AccountId", "The linked account for late charges is not set.");
                        errors.ThrowIfAny();
                    }
                    var charge = sales.InsertItem(container.financeCharge);
                    foreach (var line in payment.Lines.OfType<IReceivePaymentToSaleEventLine>().Where(l => l.SaleEventId == 0))
                        line.SaleEventId = charge.Id;
                    toPrint.Add(charge.Id);
                }

                var saved = new ReceivePaymentEventService(_companyFile).InsertItem(payment);
                int? surchargeId = null, merchantExpenseId = null;
                foreach (var recordedWith in new IBaseTransferEvent[] { container.Surcharge, container.MerchantExpense }.Where(e => e != null && !string.IsNullOrWhiteSpace(e.EventId)))
                    recordedWith.EventId = saved.EventId + recordedWith.EventId.Trim();
                if (container.Surcharge != null)
                    surchargeId = PaymentRows.RecordedWith(_companyFile.Store, new CashReceiptService(_companyFile).InsertItem(container.Surcharge), saved.Id).Id;
                if (container.MerchantExpense != null)
                    merchantExpenseId = PaymentRows.RecordedWith(_companyFile.Store, new CashPaymentService(_companyFile).InsertItem(container.MerchantExpense), saved.Id).Id;
                return new Result
                {
                    SavedReceivePaymentId = saved.Id,
                    SavedReceivePaymentEventId = saved.EventId,
                    ListOfSaleEventToPrint = toPrint.Count == 0 ? null : toPrint,
                    SurchargeCashReceiptEventId = surchargeId,
                    MerchantExpenseEventId = merchantExpenseId
                };
            });
        }

        private sealed class Result : IReceivePaymentContainerResult
        {
            public int? SavedReceivePaymentId { get; set; }

            public string SavedReceivePaymentEventId { get; set; }

            public IEnumerable<int> ListOfSaleEventToPrint { get; set; }

            public int? SurchargeCashReceiptEventId { get; set; }

            public int? MerchantExpenseEventId { get; set; }
        }
    }

    internal sealed class ApplyToSaleContainerService : IApplyToSaleContainerService
    {
        private readonly SettleSaleReturnEventService _settlements;

        public ApplyToSaleContainerService(CompanyFile companyFile)
        {
            _settlements = new SettleSaleReturnEventService(companyFile);
        }

        public void ProcessContainer(IApplyToSaleContainer container)
            => container.SettleSaleReturnEvent = _settlements.InsertItem(container?.SettleSaleReturnEvent ?? throw new ArgumentException("The container has no settlement.", nameof(container)));
    }

    internal sealed class CustomerRefundContainerService : ICustomerRefundContainerService
    {
        private readonly CompanyFile _companyFile;

        public CustomerRefundContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public CompositeObjectContainer<ICustomerRefundContainer> GetCompositeObjectNewContainer(object resetParameters = null)
            => new CompositeObjectContainer<ICustomerRefundContainer>(new CustomerRefundContainer());

        public void ProcessContainer(ICustomerRefundContainer container)
        {
            var refund = container?.PayRefund ?? throw new ArgumentException("The container has no refund.", nameof(container));
            PaymentRows.Atomically(_companyFile.Store, () =>
            {
                container.PayRefund = new PayRefundEventService(_companyFile).InsertItem(refund);
                var id = container.PayRefund.Id;
                container.CashReceipts = (container.CashReceipts ?? Enumerable.Empty<ICashReceiptEvent>()).ToList()
                    .Select(r => PaymentRows.RecordedWith(_companyFile.Store, new CashReceiptService(_companyFile).InsertItem(r), id)).ToList();
                container.CashPayments = (container.CashPayments ?? Enumerable.Empty<ICashPaymentEvent>()).ToList()
                    .Select(p => PaymentRows.RecordedWith(_companyFile.Store, new CashPaymentService(_companyFile).InsertItem(p), id)).ToList();
                return id;
            });
        }
    }

    internal sealed class PrepareBankDepositContainerService : IPrepareBankDepositContainerService
    {
        private readonly CompanyFile _companyFile;

        public PrepareBankDepositContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public CompositeObjectContainer<IPrepareBankDepositContainer> GetCompositeObjectNewContainer(object resetParameters = null)
            => new CompositeObjectContainer<IPrepareBankDepositContainer>(new PrepareBankDepositContainer { CashReceipt = new CashReceiptService(_companyFile).GetNewItem() });

        /// <summary>Saves the deposit as a cash receipt of plain lines, then marks each line with the event it deposits.</summary>
        public void ProcessContainer(IPrepareBankDepositContainer container)
        {
            var deposit = container?.CashReceipt ?? throw new ArgumentException("The container has no deposit.", nameof(container));
            var depositLines = deposit.Lines.OfType<ICashReceiptEventBankDepositLine>().ToList();
            var service = new CashReceiptService(_companyFile);
            PaymentRows.Atomically(_companyFile.Store, () =>
            {
                deposit.Lines.Clear();
                foreach (var depositLine in depositLines)
                {
                    var line = service.GetNewLine();
                    line.AccountId = depositLine.AccountId;
                    line.Description = depositLine.Description;
                    line.Amount.Value = depositLine.Amount.Value;
                    deposit.Lines.Add(line);
                }
                var saved = service.InsertItem(deposit);
                var lineRows = Rows.Where(_companyFile.Store, "BusinessEventLine", "ParentId", saved.Id).OrderBy(r => r.GetInt("RecordId")).ToList();
                for (var i = 0; i < lineRows.Count && i < depositLines.Count; i++)
                    lineRows[i].Set("DepositedEventId", depositLines[i].DepositedEventId);
                _companyFile.Store.Save();
                ((PrepareBankDepositContainer)container).CashReceipt = saved;
                return saved.Id;
            });
        }
    }

    internal sealed class BASLinkOptionsService : IBASLinkOptionsService
    {
        private readonly CompanyFile _companyFile;

        public BASLinkOptionsService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public IBASLinkOptions GetBASLinkOptions()
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = _companyFile.Store.Rows("BASLinkOption").FirstOrDefault();
                return row == null ? null : new Options { GSTReportingFreq = (BASGSTReportinFreq?)row.GetInt("GSTReportingFreq") };
            }
        }

        private sealed class Options : IBASLinkOptions
        {
            public BASGSTReportinFreq? GSTReportingFreq { get; set; }
        }
    }

    /// <summary>The server API faces of the sale service: several sales at once, finance charges and discounts.</summary>
    internal sealed partial class SaleEventService : ISAPISaleEventService
    {
        public IEnumerable<ISaleEvent> GetMultipleItemsById(IEnumerable<int> ids)
            => (ids ?? Enumerable.Empty<int>()).Distinct().Select(GetItemById).Where(s => s != null).ToList();

        public ISaleEvent GetNewFinanceCharge() => GetNewItem();

        public ISaleEvent GetNewDiscount(ISaleEvent sale, decimal discount)
        {
            var source = sale as SaleEventObject ?? throw new ArgumentException("The sale was not made by the sale service.", nameof(sale));
            var taxed = source.FinancialLines.FirstOrDefault(l => l.TaxTransaction?.TaxCodeId != null) ?? source.FinancialLines.FirstOrDefault();
            return NewDiscount(source.CardId, source.ForeignCurrencyId, source.CurrencyExchangeRate, taxed?.AccountId, taxed?.TaxTransaction?.TaxCodeId, discount, source.EventId);
        }

        public ISaleEvent GetNewDiscount(ISaleOrder order, decimal discount)
        {
            var source = order as SaleOrderObject ?? throw new ArgumentException("The order was not made by the sale order service.", nameof(order));
            var depositsCollected = Store.Rows("CompanyDefaultAccount").FirstOrDefault(r => r.GetInt("AccountIndex") == (int)DefaultAccountSettingType.DepositsCollected)?.GetInt("AccountRecordId");
            return NewDiscount(source.CardId, source.ForeignCurrencyId, source.CurrencyExchangeRate, depositsCollected, null, discount, source.EventId);
        }

        /// <summary>A credit sale of the discount (tax inclusive) to the account, taxed by the tax code.</summary>
        private ISaleEvent NewDiscount(int? cardId, int? currencyId, decimal? rate, int? accountId, int? taxCodeId, decimal discount, string number)
        {
            lock (Store.SyncRoot)
            {
                var errors = new ValidationErrors(this);
                if (accountId == null)
                    errors.Add(ValidationCodes.ERROR_ReceivePaymentMissingSurchargeAccount, "AccountId", "There is no account to give the discount from.");
                errors.ThrowIfAny();
                var credit = (SaleEventObject)GetNewItem();
                credit.CardId = cardId;
                credit.ForeignCurrencyId = currencyId;
                credit.CurrencyExchangeRate = rate;
                credit.ForeignCurrencyCode = CurrencyCode(currencyId);
                credit.Lines.Add(new SaleEventServiceLineObject { AccountId = accountId, Description = "Discount on " + number });
                var taxCode = taxCodeId == null ? null : new TaxCodeService(CompanyFile).GetItemById(taxCodeId.Value);
                SetTaxLocally(credit, 0, taxCode, -discount, null);
                return credit;
            }
        }
    }

    /// <summary>The server API faces of the cash receipt service: several receipts at once, and a receipt's reversal.</summary>
    internal sealed partial class CashReceiptService : ISAPICashReceiptEventService
    {
        public IEnumerable<ICashReceiptEvent> GetMultipleItemsById(IEnumerable<int> ids)
            => (ids ?? Enumerable.Empty<int>()).Distinct().Select(GetItemById).Where(s => s != null).ToList();

        public ICashReceiptEvent GetReversal(ICashReceiptEvent cashReceipt) => TransferReversal.Reverse(cashReceipt, (ICashReceiptEvent)new CashReceiptEventObject());
    }

    /// <summary>The server API faces of the cash payment service: several payments at once, and a payment's reversal.</summary>
    internal sealed partial class CashPaymentService : ISAPICashPaymentEventService
    {
        public IEnumerable<ICashPaymentEvent> GetMultipleItemsById(IEnumerable<int> ids)
            => (ids ?? Enumerable.Empty<int>()).Distinct().Select(GetItemById).Where(s => s != null).ToList();

        public ICashPaymentEvent GetReversal(ICashPaymentEvent cashPayment) => TransferReversal.Reverse(cashPayment, (ICashPaymentEvent)new CashPaymentEventObject());
    }

    internal static class TransferReversal
    {
        /// <summary>The reversal of a saved transfer event: a new one of the same account, card, date and lines, each line's amount and tax negated.</summary>
        public static T Reverse<T>(T original, T reversal) where T : IBaseTransferEvent
        {
            var source = original as TransferEventObject ?? throw new ArgumentException("The event was not made by its service.", nameof(original));
            var target = (TransferEventObject)(object)reversal;
            target.AccountId = source.AccountId;
            target.CardId = source.CardId;
            target.CategoryId = source.CategoryId;
            target.DateOccurred = source.DateOccurred;
            target.Memo = source.Memo;
            foreach (var property in source.Properties)
                target.Properties[property.Key] = property.Value;
            foreach (var line in source.TransferLines)
            {
                var copy = target.NewLine();
                copy.AccountId = line.AccountId;
                copy.JobId = line.JobId;
                copy.Description = line.Description;
                copy.UnitCount = line.UnitCount;
                copy.Amount.Value = -line.Amount.Value;
                if (line.TaxTransaction != null)
                {
                    var tax = new TaxTransactionObject(line.TaxTransaction.TaxCodeId, line.TaxTransaction.IsCollected);
                    foreach (var component in line.TaxTransaction.Component)
                        tax.Component.Add(new TaxTransactionComponentObject(component.TaxCodeId, -component.Amount.Value));
                    copy.TaxTransaction = tax;
                }
                target.AddLine(copy);
            }
            return reversal;
        }
    }
}
