// Stand-in for Huxley's transfer event services: cash payments (spend money) and cash receipts (receive money). Rows
// written per event (see EventRows.cs for the lines, their tax and the journal rows):
//   BusinessEvent     {RecordId, Uid, ChangeCtr, LastModified, Type: 4 (cash payment, BusinessEventOfType.Spend) or 5 (cash receipt, Receipt), Description (the
//                      payment or receipt number), DateOccurred, Memo, AccountId (paid from or received into), CategoryId,
//                      CardId, TransactionSource, IsTaxInclusive, Properties (the event properties by key), CachedAmount
//                      (the total of the lines, tax exclusive), CachedTaxAmount (their tax), ForeignCurrencyId: null; a cash payment also Address, Text01..03,
//                      ChequeAlreadyPrinted, DocumentActionIntended; a cash receipt also PaymentMethodId (a PaymentMethod row)}
//   BusinessEventLine {..., Type: the event's, IsCredit: false for a payment's lines, true for a receipt's} per line
//   JournalTransaction {JournalType: 2 (payment) or 1 (receipt), Description: memo}: a payment debits each line's account
//                      (and its tax to the tax code's paid account, or the line's account when the code has none) and
//                      credits the account paid from with the total; a receipt the other way round (tax collected).
// A blank number gets the next number of the account (digits, one more than the largest in use by the kind of event).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal abstract class TransferEventService<T, TObject> : BusinessObjectService<T, TObject>
        where T : class, IBaseTransferEvent
        where TObject : TransferEventObject, T, new()
    {
        protected TransferEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        /// <summary>BusinessEvent.Type of the events of this service.</summary>
        protected abstract int EventType { get; }

        protected abstract SourceJournalType JournalType { get; }

        /// <summary>True for money received (lines credited, tax collected).</summary>
        protected abstract bool IsReceipt { get; }

        protected override string EntityName => "BusinessEvent";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == EventType);

        public override T GetNewItem() => new TObject { DateOccurred = DateUtility.TodayForClient() };

        public string GetNextEventId(int accountId)
        {
            lock (Store.SyncRoot)
                return EventRows.NextNumber(ObjectRows.Where(r => r.GetInt("AccountId") == accountId).Select(r => r.GetString("Description")), string.Empty, 1);
        }

        protected void SetTaxExclusive(T transferEvent, int lineIndex, ITaxCode taxCode)
        {
            var line = LineAt(transferEvent, lineIndex);
            line.TaxTransaction = taxCode == null ? null : EventRows.TaxExclusive(taxCode, IsReceipt, line.Amount.Value);
        }

        protected void SetTaxInclusive(T transferEvent, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount)
        {
            var line = LineAt(transferEvent, lineIndex);
            var tax = taxCode == null ? 0m : EventRows.TaxPartOf(taxCode, taxInclusiveAmount);
            line.Amount.Value = taxInclusiveAmount - tax;
            line.TaxTransaction = taxCode == null ? null : EventRows.TaxOf(taxCode, IsReceipt, tax);
        }

        protected override TObject Load(JObject row)
        {
            var transferEvent = Identify(new TObject(), row);
            transferEvent.EventId = row.GetString("Description");
            transferEvent.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            transferEvent.Memo = row.GetString("Memo");
            transferEvent.AccountId = row.GetInt("AccountId");
            transferEvent.CategoryId = row.GetInt("CategoryId");
            transferEvent.CardId = row.GetInt("CardId");
            transferEvent.Source = (TransactionSourceOption?)row.GetInt("TransactionSource");
            transferEvent.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            if (row["Properties"] is JObject properties)
                foreach (var property in properties.Properties())
                    transferEvent.Properties[property.Name] = new PropertyObject((property.Value as JValue)?.Value);
            LoadMore(transferEvent, row);

            foreach (var lineRow in Rows.Where(Store, "BusinessEventLine", "ParentId", transferEvent.Id))
            {
                var line = transferEvent.NewLine();
                line.Id = lineRow.GetInt("RecordId") ?? 0;
                line.ChangeCtr = lineRow.GetBytes("ChangeCtr");
                line.Description = lineRow.GetString("Description");
                line.AccountId = lineRow.GetInt("AccountId");
                line.JobId = lineRow.GetInt("JobId");
                line.UnitCount = EventRows.NullableDecimal(lineRow, "UnitCount");
                line.TaxTransaction = EventRows.LoadTax(Store, line.Id);
                line.Amount.Value = lineRow.GetDecimal("Amount");
                transferEvent.AddLine(line);
            }
            return transferEvent;
        }

        /// <summary>Reads the fields of the kind of event.</summary>
        protected virtual void LoadMore(TObject transferEvent, JObject row)
        {
        }

        /// <summary>Writes the fields of the kind of event.</summary>
        protected virtual void WriteMore(TObject transferEvent, JObject row)
        {
        }

        protected override void Validate(TObject transferEvent, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(transferEvent);
            if (transferEvent.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(IBaseTransferEvent.DateOccurred), "The date is required.");
            if (transferEvent.ForeignCurrencyId != null)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IBaseTransferEvent.ForeignCurrencyId), $"A {ObjectName} cannot be in a foreign currency.");
            if (transferEvent.AccountId == null)
                errors.Add(ValidationCodes.ValueRequired, nameof(IBaseTransferEvent.AccountId), "The account is required.");
            else
                CheckAccount(transferEvent.AccountId, nameof(IBaseTransferEvent.AccountId), errors);
            if (transferEvent.CardId != null && Rows.ById(Store, "Card", transferEvent.CardId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IBaseTransferEvent.CardId), $"There is no card {transferEvent.CardId}.");
            if (transferEvent.CategoryId != null && Rows.ById(Store, "Category", transferEvent.CategoryId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IBaseTransferEvent.CategoryId), $"There is no category {transferEvent.CategoryId}.");
            if (!string.IsNullOrWhiteSpace(transferEvent.EventId)
                && ObjectRows.Any(r => r.GetInt("RecordId") != transferEvent.Id && r.GetInt("AccountId") == transferEvent.AccountId
                                       && string.Equals(r.GetString("Description"), transferEvent.EventId.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IBaseTransferEvent.EventId), $"Another {ObjectName} of the account has the number {transferEvent.EventId}.");

            var lines = transferEvent.TransferLines.ToList();
            if (lines.Count == 0)
                errors.Add(ValidationCodes.JournalHasNoLines, "Lines", $"A {ObjectName} needs lines.");
            foreach (var line in lines)
            {
                if (line.AccountId == null)
                    errors.Add(ValidationCodes.ValueRequired, nameof(ITransferEventLine.AccountId), "Each line needs an account.");
                else
                    CheckAccount(line.AccountId, nameof(ITransferEventLine.AccountId), errors);
                if (line.JobId != null && Rows.ById(Store, "Job", line.JobId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(ITransferEventLine.JobId), $"There is no job {line.JobId}.");
                if (line.TaxTransaction?.TaxCodeId != null && Rows.ById(Store, "TaxCode", line.TaxTransaction.TaxCodeId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, "TaxCodeId", $"There is no tax code {line.TaxTransaction.TaxCodeId}.");
            }
        }

        protected override void Write(TObject transferEvent, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(transferEvent.EventId))
                transferEvent.EventId = GetNextEventId(transferEvent.AccountId.Value);

            var lines = transferEvent.TransferLines.ToList();
            var tax = lines.Sum(l => EventRows.TaxTotal(l.TaxTransaction));
            var total = lines.Sum(l => l.Amount.Value) + tax;
            var properties = new JObject();
            foreach (var property in transferEvent.Properties)
                properties[property.Key] = property.Value?.Value == null ? JValue.CreateNull() : JToken.FromObject(property.Value.Value);

            row.Set("Type", EventType);
            row.Set("Description", transferEvent.EventId.Trim());
            row.Set("DateOccurred", transferEvent.DateOccurred);
            row.Set("Memo", transferEvent.Memo);
            row.Set("AccountId", transferEvent.AccountId);
            row.Set("CategoryId", transferEvent.CategoryId);
            row.Set("CardId", transferEvent.CardId);
            row.Set("TransactionSource", transferEvent.Source);
            row.Set("IsTaxInclusive", transferEvent.Properties.TryGetValue(EventPropertyKeys.IsTaxInclusiveOnScreen, out var inclusive) && inclusive?.Value is bool b && b);
            row["Properties"] = properties;
            row.Set("CachedAmount", total - tax);
            row.Set("CachedTaxAmount", tax);
            row.Set("ForeignCurrencyId", null);
            WriteMore(transferEvent, row);

            var nextLineId = Math.Max(Store.NextId("BusinessEventLine"), lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);

            // Lines of a payment are debits, of a receipt credits; the account paid from or received into takes the total.
            var lineIsCredit = IsReceipt;
            var transactionId = EventRows.NewJournalTransaction(Store, JournalType, transferEvent.DateOccurred, transferEvent.Memo, id);
            foreach (var line in lines)
            {
                var lineId = line.Id > 0 ? line.Id : nextLineId++;
                var lineRow = new JObject { ["RecordId"] = lineId };
                lineRow.Set("ChangeCtr", ChangeCounters.Next());
                lineRow.Set("ParentId", id);
                lineRow.Set("Type", EventType);
                lineRow.Set("AccountId", line.AccountId);
                lineRow.Set("JobId", line.JobId);
                lineRow.Set("IsCredit", lineIsCredit);
                lineRow.Set("Amount", line.Amount.Value);
                lineRow.Set("Description", line.Description);
                lineRow.Set("UnitCount", line.UnitCount);
                Store.Insert("BusinessEventLine", lineRow);
                EventRows.WriteTax(Store, lineId, line.TaxTransaction);

                EventRows.AddJournalLine(Store, transactionId, line.AccountId, line.JobId, line.Amount.Value, lineIsCredit, line.Description);
                var lineTax = EventRows.TaxTotal(line.TaxTransaction);
                if (lineTax != 0m)
                {
                    var taxAccountId = EventRows.TaxAccountOf(Store, line.TaxTransaction.TaxCodeId ?? 0, IsReceipt);
                    EventRows.AddJournalLine(Store, transactionId, taxAccountId ?? line.AccountId, line.JobId, lineTax, lineIsCredit, line.Description);
                }
            }
            EventRows.AddJournalLine(Store, transactionId, transferEvent.AccountId, null, total, !lineIsCredit, transferEvent.Memo);
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
        }

        private TransferEventLineObject LineAt(T transferEvent, int lineIndex)
        {
            if (transferEvent == null)
                throw new ArgumentNullException(nameof(transferEvent));
            var lines = ((TransferEventObject)(object)transferEvent).TransferLines.ToList();
            if (lineIndex < 0 || lineIndex >= lines.Count)
                throw new ArgumentOutOfRangeException(nameof(lineIndex), lineIndex, $"The {ObjectName} has no such line.");
            return lines[lineIndex];
        }

        private void CheckAccount(int? accountId, string propertyName, ValidationErrors errors)
        {
            var account = Rows.ById(Store, "Account", accountId);
            if (account == null)
                errors.Add(ValidationCodes.ReferenceNotFound, propertyName, $"There is no account {accountId}.");
            else if (account.GetBool("IsHeader"))
                errors.Add(ValidationCodes.HeaderAccountNotAllowed, propertyName, "A header account cannot be used.");
        }

        private void CheckLineVersions(TObject transferEvent)
        {
            foreach (var line in transferEvent.TransferLines.Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, "BusinessEventLine", line.Id);
                if (lineRow == null || lineRow.GetInt("ParentId") != transferEvent.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {transferEvent.EventId} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {transferEvent.EventId} was changed since it was read.");
            }
        }
    }

    internal sealed partial class CashPaymentService : TransferEventService<ICashPaymentEvent, CashPaymentEventObject>, ICashPaymentServiceLocalTax
    {
        public CashPaymentService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "cash payment";

        protected override int EventType => (int)BusinessEventOfType.Spend;

        protected override SourceJournalType JournalType => SourceJournalType.Payment;

        protected override bool IsReceipt => false;

        public ICashPaymentEventLine GetNewLine() => new CashPaymentEventLineObject();

        public void SetTaxLocally(ICashPaymentEvent cashPaymentEvent, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxExclusive(cashPaymentEvent, lineIndex, taxCode);

        public void SetTaxLocally(ICashPaymentEvent cashPaymentEvent, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxInclusive(cashPaymentEvent, lineIndex, taxCode, taxInclusiveAmount);

        protected override void LoadMore(CashPaymentEventObject payment, JObject row)
        {
            payment.Address = row.GetString("Address");
            payment.Text01 = row.GetString("Text01");
            payment.Text02 = row.GetString("Text02");
            payment.Text03 = row.GetString("Text03");
            payment.ChequeAlreadyPrinted = row.GetBool("ChequeAlreadyPrinted");
            payment.DocumentActionIntended = (DocumentAction)(row.GetInt("DocumentActionIntended") ?? (int)DocumentAction.Print);
        }

        protected override void WriteMore(CashPaymentEventObject payment, JObject row)
        {
            row.Set("Address", payment.Address);
            row.Set("Text01", payment.Text01);
            row.Set("Text02", payment.Text02);
            row.Set("Text03", payment.Text03);
            row.Set("ChequeAlreadyPrinted", payment.ChequeAlreadyPrinted);
            row.Set("DocumentActionIntended", (int)payment.DocumentActionIntended);
        }
    }

    internal sealed partial class CashReceiptService : TransferEventService<ICashReceiptEvent, CashReceiptEventObject>, ICashReceiptServiceLocalTax
    {
        public CashReceiptService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "cash receipt";

        protected override int EventType => (int)BusinessEventOfType.Receipt;

        protected override SourceJournalType JournalType => SourceJournalType.Receipt;

        protected override bool IsReceipt => true;

        public ICashReceiptEventLine GetNewLine() => new CashReceiptEventLineObject();

        public void SetTaxLocally(ICashReceiptEvent cashReceiptEvent, int lineIndex, ITaxCode taxCode, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxInclusive(cashReceiptEvent, lineIndex, taxCode, taxInclusiveAmount);

        public void SetTaxLocally(ICashReceiptEvent cashReceiptEvent, int lineIndex, ITaxCode taxCode, IDictionary<int, ITaxCode> taxCodes)
            => SetTaxExclusive(cashReceiptEvent, lineIndex, taxCode);

        public override ICashReceiptEvent GetNewItem()
        {
            var receipt = (CashReceiptEventObject)base.GetNewItem();
            receipt.AccrualSwitchedOn = AccrualSwitchedOn();
            return receipt;
        }

        protected override void LoadMore(CashReceiptEventObject receipt, JObject row)
        {
            var paymentMethodId = row.GetInt("PaymentMethodId");
            receipt.PaymentBankingDetails = paymentMethodId == null ? null : new PaymentDetailsVO { PaymentMethodId = paymentMethodId.Value };
            receipt.AccrualSwitchedOn = AccrualSwitchedOn();
        }

        protected override void WriteMore(CashReceiptEventObject receipt, JObject row)
        {
            row.Set("PaymentMethodId", receipt.PaymentBankingDetails?.PaymentMethodId);
        }

        protected override void Validate(CashReceiptEventObject receipt, JObject existingRow, ValidationErrors errors)
        {
            base.Validate(receipt, existingRow, errors);
            var paymentMethodId = receipt.PaymentBankingDetails?.PaymentMethodId;
            if (paymentMethodId != null && Rows.ById(Store, "PaymentMethod", paymentMethodId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ICashReceiptEvent.PaymentBankingDetails), $"There is no payment method {paymentMethodId}.");
        }

        private bool AccrualSwitchedOn()
            => Store.Rows("CompanyPreference").FirstOrDefault()?.GetBool("AccrualSwitchedOn", true) ?? true;
    }
}
