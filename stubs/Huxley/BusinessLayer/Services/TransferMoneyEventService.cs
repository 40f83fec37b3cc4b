// Stand-in for Huxley's transfer money service and container service. Rows written per transfer:
//   BusinessEvent     {RecordId, Uid, ChangeCtr, LastModified, Type: 20 (BusinessEventOfType.TransferMoney), Description (the
//                      transfer number), DateOccurred, Memo, AccountId (the account the money comes from), CategoryId,
//                      CachedAmount (the amount), CachedTaxAmount: 0}
//   BusinessEventLine {RecordId, ChangeCtr, ParentId, Type: 20, AccountId (the account the money goes to), Amount, IsCredit: false}
//   JournalTransaction {JournalType: 0 (general), Description: memo}: debits the account the money goes to and credits the
//                      account it comes from with the amount (see EventRows.cs).
// A blank number gets the next number of the transfers (digits, one more than the largest in use).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class TransferMoneyEventObject : BusinessObjectBase, ITransferMoneyEvent
    {
        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CategoryId { get; set; }

        public decimal Amount { get; set; }

        public int? FromAccountId { get; set; }

        public int? ToAccountId { get; set; }

        /// <summary>The record id of the line that takes the money to ToAccountId; 0 until saved.</summary>
        public int LineId { get; set; }
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class TransferMoneyEventService : BusinessObjectService<ITransferMoneyEvent, TransferMoneyEventObject>, ITransferMoneyEventService
    {
        private const int EventType = (int)BusinessEventOfType.TransferMoney;

        public TransferMoneyEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "BusinessEvent";

        protected override string ObjectName => "transfer of money";

        protected override System.Collections.Generic.IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == EventType);

        public override ITransferMoneyEvent GetNewItem() => new TransferMoneyEventObject { DateOccurred = DateUtility.TodayForClient() };

        protected override TransferMoneyEventObject Load(JObject row)
        {
            var transfer = Identify(new TransferMoneyEventObject(), row);
            transfer.EventId = row.GetString("Description");
            transfer.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            transfer.Memo = row.GetString("Memo");
            transfer.CategoryId = row.GetInt("CategoryId");
            transfer.FromAccountId = row.GetInt("AccountId");
            var line = Rows.Where(Store, "BusinessEventLine", "ParentId", transfer.Id).FirstOrDefault();
            transfer.LineId = line?.GetInt("RecordId") ?? 0;
            transfer.ToAccountId = line?.GetInt("AccountId");
            transfer.Amount = line?.GetDecimal("Amount") ?? row.GetDecimal("CachedAmount");
            return transfer;
        }

        protected override void Validate(TransferMoneyEventObject transfer, JObject existingRow, ValidationErrors errors)
        {
            if (transfer.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(ITransferMoneyEvent.DateOccurred), "The date is required.");
            if (transfer.Amount <= 0m)
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(ITransferMoneyEvent.Amount), "The amount must be more than zero.");
            CheckAccount(transfer.FromAccountId, nameof(ITransferMoneyEvent.FromAccountId), ValidationCodes.TransferFromAccountInvalid, errors);
            CheckAccount(transfer.ToAccountId, nameof(ITransferMoneyEvent.ToAccountId), ValidationCodes.TransferToAccountInvalid, errors);
            if (transfer.FromAccountId != null && transfer.FromAccountId == transfer.ToAccountId)
            {
                errors.Add(ValidationCodes.TransferAccountsSame, nameof(ITransferMoneyEvent.FromAccountId), "The accounts of a transfer must differ.");
                errors.Add(ValidationCodes.TransferAccountsSame, nameof(ITransferMoneyEvent.ToAccountId), "The accounts of a transfer must differ.");
            }
            if (transfer.CategoryId != null && Rows.ById(Store, "Category", transfer.CategoryId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(ITransferMoneyEvent.CategoryId), $"There is no category {transfer.CategoryId}.");
            if (!string.IsNullOrWhiteSpace(transfer.EventId)
                && ObjectRows.Any(r => r.GetInt("RecordId") != transfer.Id && string.Equals(r.GetString("Description"), transfer.EventId.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(ITransferMoneyEvent.EventId), $"Another transfer has the number {transfer.EventId}.");
        }

        protected override void Write(TransferMoneyEventObject transfer, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(transfer.EventId))
                transfer.EventId = EventRows.NextNumber(ObjectRows.Select(r => r.GetString("Description")), string.Empty, 1);

            row.Set("Type", EventType);
            row.Set("Description", transfer.EventId.Trim());
            row.Set("DateOccurred", transfer.DateOccurred);
            row.Set("Memo", transfer.Memo);
            row.Set("AccountId", transfer.FromAccountId);
            row.Set("CategoryId", transfer.CategoryId);
            row.Set("CachedAmount", transfer.Amount);
            row.Set("CachedTaxAmount", 0m);

            var lineId = transfer.LineId > 0 ? transfer.LineId : Store.NextId("BusinessEventLine");
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
            var lineRow = new JObject { ["RecordId"] = lineId };
            lineRow.Set("ChangeCtr", ChangeCounters.Next());
            lineRow.Set("ParentId", id);
            lineRow.Set("Type", EventType);
            lineRow.Set("AccountId", transfer.ToAccountId);
            lineRow.Set("IsCredit", false);
            lineRow.Set("Amount", transfer.Amount);
            lineRow.Set("Description", transfer.Memo);
            Store.Insert("BusinessEventLine", lineRow);

            var transactionId = EventRows.NewJournalTransaction(Store, SourceJournalType.General, transfer.DateOccurred, transfer.Memo, id);
            EventRows.AddJournalLine(Store, transactionId, transfer.ToAccountId, null, transfer.Amount, false, transfer.Memo);
            EventRows.AddJournalLine(Store, transactionId, transfer.FromAccountId, null, transfer.Amount, true, transfer.Memo);
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
        }

        private void CheckAccount(int? accountId, string propertyName, ValidationCodes invalidCode, ValidationErrors errors)
        {
            var account = Rows.ById(Store, "Account", accountId);
            if (account == null)
                errors.Add(invalidCode, propertyName, $"There is no account {accountId}.");
            else if (account.GetBool("IsHeader"))
                errors.Add(invalidCode, propertyName, "A header account cannot take a transfer.");
        }
    }

    internal sealed class TransferMoneyEventContainerService : ITransferMoneyEventContainerService
    {
        private readonly TransferMoneyEventService _service;

        public TransferMoneyEventContainerService(CompanyFile companyFile)
        {
            _service = new TransferMoneyEventService(companyFile);
        }

        public void ProcessContainer(TransferMoneyEventContainer container, bool warningsAsErrors, out int? updatedId)
        {
            var transfer = container?.TransferMoneyEvent ?? throw new ArgumentException("The container has no transfer.", nameof(container));
            if (transfer.Id == 0)
                transfer = _service.InsertItem(transfer, warningsAsErrors);
            else
                _service.UpdateItem(transfer, warningsAsErrors);
            updatedId = transfer.Id;
        }
    }
}
