// Stand-in for Huxley's inventory journal services: inventory adjustments and builds (build items). Rows written per
// journal (see EventRows.cs for the journal rows):
//   BusinessEvent     {RecordId, Uid, ChangeCtr, LastModified, Type: 10 (adjustment) or 9 (build), as the adapter's query
//                      helpers read them, Description (the journal number; a blank one gets the next "IJ" number of the
//                      inventory journals, e.g. "IJ000002"), DateOccurred, DateOccurredIs13Period, Memo, CategoryId}
//   BusinessEventLine {RecordId, ChangeCtr, ParentId, Type (the journal's), LineNumber (1, 2, ...), ItemId, LocationId (the
//                      default location when the line names none and the file has locations), UnitCount (negative: taken out), UnitAmount (unit cost),
//                      Amount, AccountId, JobId, Description, IsCredit: false}
//   InventoryTransaction {RecordId, BusinessEventLineId, ItemId, LocationId, Quantity (the line's UnitCount), UnitCost}: an
//                      item's quantity on hand is the sum of its quantities, its value on hand the sum of quantity times cost
//   JournalTransaction {JournalType: 6 (inventory), Description: memo}, JournalLine: each line's amount debited to the item's
//                      asset account (a build line's own account, which is that); an adjustment line's also credited to the
//                      line's account
// A journal needs lines of inventoried items; an adjustment line with an amount needs an account; a build's amounts sum to
// nothing. A save deletes the journal's old lines, inventory transactions and journal rows and writes them anew (a line
// keeps its RecordId); a delete removes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal abstract class InventoryEventService<T, TObject, TLine, TLineObject> : BusinessObjectService<T, TObject>
        where T : class, IInventoryEvent<TLine>
        where TObject : InventoryEventObject<TLine>, T, new()
        where TLine : IInventoryEventLine
        where TLineObject : InventoryEventLineObject, TLine, new()
    {
        public const int AdjustmentType = 10;
        public const int BuildType = 9;

        protected InventoryEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        /// <summary>BusinessEvent.Type of the journals of this service.</summary>
        protected abstract int EventType { get; }

        protected override string EntityName => "BusinessEvent";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == EventType);

        public override T GetNewItem() => new TObject { DateOccurred = DateUtility.TodayForClient() };

        public TLine GetNewLine() => new TLineObject();

        /// <summary>Checks the journal's lines as the kind of journal needs.</summary>
        protected abstract void ValidateLines(IList<TLine> lines, ValidationErrors errors);

        /// <summary>Posts a line with an amount (debited to the item's asset account).</summary>
        protected abstract void Post(int transactionId, TLine line, int? assetAccountId);

        protected override TObject Load(JObject row)
        {
            var journal = Identify(new TObject(), row);
            journal.Description = row.GetString("Description");
            journal.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            journal.DateOccurredIs13Period = row.GetBool("DateOccurredIs13Period");
            journal.Memo = row.GetString("Memo");
            journal.CategoryId = row.GetInt("CategoryId");
            foreach (var lineRow in Rows.Where(Store, "BusinessEventLine", "ParentId", journal.Id).OrderBy(r => r.GetInt("LineNumber")))
            {
                var line = new TLineObject
                {
                    Id = lineRow.GetInt("RecordId") ?? 0,
                    ChangeCtr = lineRow.GetBytes("ChangeCtr"),
                    Description = lineRow.GetString("Description"),
                    ItemId = lineRow.GetInt("ItemId") ?? 0,
                    LocationId = lineRow.GetInt("LocationId"),
                    UnitCount = lineRow.GetDecimal("UnitCount"),
                    UnitAmount = lineRow.GetDecimal("UnitAmount"),
                    TotalAmount = lineRow.GetDecimal("Amount"),
                    AccountId = lineRow.GetInt("AccountId"),
                    JobId = lineRow.GetInt("JobId")
                };
                journal.Lines.Add(line);
            }
            return journal;
        }

        protected override void Validate(TObject journal, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(journal);
            if (journal.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(journal.DateOccurred), "The date is required.");
            if (journal.CategoryId != null && Rows.ById(Store, "Category", journal.CategoryId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(journal.CategoryId), $"There is no category {journal.CategoryId}.");
            if (!string.IsNullOrWhiteSpace(journal.Description)
                && InventoryJournals().Any(r => r.GetInt("RecordId") != journal.Id && string.Equals(r.GetString("Description"), journal.Description.Trim(), StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.ADJ_IS_IMPORT_DUPLICATE, nameof(journal.Description), $"Another inventory journal has the number {journal.Description}.");
            if (journal.Lines.Count == 0)
                errors.Add(ValidationCodes.JournalHasNoLines, "Lines", "An inventory journal needs lines.");
            foreach (var line in journal.Lines)
            {
                var item = Rows.ById(Store, "Item", line.ItemId);
                if (item == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(line.ItemId), $"There is no item {line.ItemId}.");
                else if (!Rows.IsReferenced(Store, "InventoriedItem", "ItemId", line.ItemId))
                    errors.Add(ValidationCodes.SVC_NONINVITEM_NOMORESERVADJ, nameof(line.ItemId), $"The item {item.GetString("ItemNumber")} is not inventoried.");
                if (line.AccountId != null)
                {
                    var account = Rows.ById(Store, "Account", line.AccountId);
                    if (account == null)
                        errors.Add(ValidationCodes.ReferenceNotFound, nameof(line.AccountId), $"There is no account {line.AccountId}.");
                    else if (account.GetBool("IsHeader"))
                        errors.Add(ValidationCodes.HeaderAccountNotAllowed, nameof(line.AccountId), "A header account cannot be used.");
                }
                if (line.JobId != null && Rows.ById(Store, "Job", line.JobId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(line.JobId), $"There is no job {line.JobId}.");
                if (line.LocationId != null && Rows.ById(Store, "Location", line.LocationId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(line.LocationId), $"There is no location {line.LocationId}.");
            }
            ValidateLines(journal.Lines, errors);
        }

        protected override void Write(TObject journal, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(journal.Description))
                journal.Description = EventRows.NextNumber(InventoryJournals().Select(r => r.GetString("Description")), "IJ", 6);
            row.Set("Type", EventType);
            row.Set("Description", journal.Description.Trim());
            row.Set("DateOccurred", journal.DateOccurred);
            row.Set("DateOccurredIs13Period", journal.DateOccurredIs13Period);
            row.Set("Memo", journal.Memo);
            row.Set("CategoryId", journal.CategoryId);

            var nextLineId = Math.Max(Store.NextId("BusinessEventLine"), journal.Lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            DeleteRows(row);

            var defaultLocationId = new Lazy<int?>(() => Store.Rows("Location").Any() ? new LocationService(CompanyFile).GetDefaultLocationId() : (int?)null);
            var transactionId = EventRows.NewJournalTransaction(Store, SourceJournalType.Inventory, journal.DateOccurred, journal.Memo, id);
            var lineNumber = 0;
            foreach (var line in journal.Lines)
            {
                var lineId = line.Id > 0 ? line.Id : nextLineId++;
                var locationId = line.LocationId ?? defaultLocationId.Value;
                var lineRow = new JObject { ["RecordId"] = lineId };
                lineRow.Set("ChangeCtr", ChangeCounters.Next());
                lineRow.Set("ParentId", id);
                lineRow.Set("Type", EventType);
                lineRow.Set("LineNumber", ++lineNumber);
                lineRow.Set("ItemId", line.ItemId);
                lineRow.Set("LocationId", locationId);
                lineRow.Set("UnitCount", line.UnitCount);
                lineRow.Set("UnitAmount", line.UnitAmount);
                lineRow.Set("Amount", line.TotalAmount);
                lineRow.Set("AccountId", line.AccountId);
                lineRow.Set("JobId", line.JobId);
                lineRow.Set("Description", line.Description);
                lineRow.Set("IsCredit", false);
                Store.Insert("BusinessEventLine", lineRow);

                var transaction = Rows.New(Store, "InventoryTransaction", false);
                transaction.Set("BusinessEventLineId", lineId);
                transaction.Set("ItemId", line.ItemId);
                transaction.Set("LocationId", locationId);
                transaction.Set("Quantity", line.UnitCount);
                transaction.Set("UnitCost", line.UnitAmount);

                if (line.TotalAmount != 0m)
                    Post(transactionId, line, Rows.ById(Store, "Item", line.ItemId)?.GetInt("AssetAccountId"));
            }
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            foreach (var lineRow in Rows.Where(Store, "BusinessEventLine", "ParentId", id).ToList())
                Rows.DeleteWhere(Store, "InventoryTransaction", "BusinessEventLineId", lineRow.GetInt("RecordId").Value);
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
        }

        /// <summary>The adjustments and builds, which share their numbers.</summary>
        private IEnumerable<JObject> InventoryJournals()
            => Store.Rows(EntityName).Where(r => r.GetInt("Type") == AdjustmentType || r.GetInt("Type") == BuildType);

        private void CheckLineVersions(TObject journal)
        {
            foreach (var line in journal.Lines.Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, "BusinessEventLine", line.Id);
                if (lineRow == null || lineRow.GetInt("ParentId") != journal.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {journal.Description} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of {ObjectName} {journal.Description} was changed since it was read.");
            }
        }
    }

    internal sealed class InventoryAdjustmentEventService
        : InventoryEventService<IInventoryAdjustmentEvent, InventoryAdjustmentEventObject, IInventoryAdjustmentEventLine, InventoryAdjustmentEventLineObject>,
          IInventoryAdjustmentEventService
    {
        public InventoryAdjustmentEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "inventory adjustment";

        protected override int EventType => AdjustmentType;

        protected override void ValidateLines(IList<IInventoryAdjustmentEventLine> lines, ValidationErrors errors)
        {
            if (lines.Any(l => l.TotalAmount != 0m && l.AccountId == null))
                errors.Add(ValidationCodes.ValueRequired, nameof(IInventoryEventLine.AccountId), "Each line with an amount needs an account.");
        }

        protected override void Post(int transactionId, IInventoryAdjustmentEventLine line, int? assetAccountId)
        {
            EventRows.AddJournalLine(Store, transactionId, assetAccountId, line.JobId, line.TotalAmount, false, line.Description);
            EventRows.AddJournalLine(Store, transactionId, line.AccountId, line.JobId, line.TotalAmount, true, line.Description);
        }
    }

    internal sealed class BuildItemEventService
        : InventoryEventService<IBuildItemEvent, BuildItemEventObject, IBuildItemEventLine, BuildItemEventLineObject>, IBuildItemEventService
    {
        public BuildItemEventService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string ObjectName => "inventory build";

        protected override int EventType => BuildType;

        protected override void ValidateLines(IList<IBuildItemEventLine> lines, ValidationErrors errors)
        {
            if (lines.Sum(l => l.TotalAmount) != 0m)
                errors.Add(ValidationCodes.JournalOutOfBalance, nameof(IInventoryEventLine.TotalAmount), "The amounts of a build's lines must sum to nothing.");
        }

        protected override void Post(int transactionId, IBuildItemEventLine line, int? assetAccountId)
            => EventRows.AddJournalLine(Store, transactionId, line.AccountId ?? assetAccountId, line.JobId, line.TotalAmount, false, line.Description);
    }
}
