// Stand-in for Huxley's general accounting service (general journals). Rows written per journal:
//   BusinessEvent           {RecordId, Uid, ChangeCtr, Type: 2, Description (the journal number), DateOccurred, Memo,
//                            DateOccurredIs13Period, CategoryId, ForeignCurrencyId, CurrencyExchangeRate}
//   BusinessEventLine       {RecordId, ChangeCtr, ParentId, AccountId, JobId, IsCredit, Amount (tax exclusive), Description,
//                            AmountForeign, UnitCount}
//   TaxTransaction          {RecordId, BusinessEventLineId, TaxCodeId, IsCollected}         (per line with a tax code)
//   TaxTransactionComponent {RecordId, TaxTransactionId, TaxCodeId, Amount}                 (the line's tax)
//   JournalTransaction      {..., JournalType: 0 (general), Description (memo), BusinessEventId}  (the journal as posted,
//                            which moves the accounts' balances and registers: see EventRows.cs)
//   JournalLine             {RecordId, ChangeCtr, JournalTransactionRecordId, AccountRecordId, JobId, Amount, IsCredit,
//                            Description, Cleared: false}  (one per line, and one per tax amount to the tax code's
//                            collected or paid account when it has one)
// A foreign currency journal (ForeignCurrencyId set) has each line's local Amount computed as its AmountForeign times the
// exchange rate, rounded to cents; its currency code is read from the Currency row.
// Tax is the line's amount times the code's rate, rounded to cents; a withholding (PAYG) tax is stored negative. The
// journal must balance: debits and their tax equal credits and their tax.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class GeneralAccountingService : BusinessObjectService<IGeneralAccountingEvent, GeneralAccountingEventObject>, IGeneralAccountingServiceLocalTax
    {
        private const int GeneralJournalEventType = 2;
        private static readonly Regex JournalNumber = new Regex(@"^GJ(\d+)$", RegexOptions.IgnoreCase);

        public GeneralAccountingService(CompanyFile companyFile) : base(companyFile)
        {
        }

        protected override string EntityName => "BusinessEvent";

        protected override string ObjectName => "general journal";

        protected override IEnumerable<JObject> ObjectRows => Store.Rows(EntityName).Where(r => r.GetInt("Type") == GeneralJournalEventType);

        public override IGeneralAccountingEvent GetNewItem() => new GeneralAccountingEventObject { DateOccurred = DateUtility.TodayForClient() };

        public IGeneralAccountingEventLine GetLine() => new GeneralAccountingEventLineObject();

        public void SetTaxLocally(IGeneralAccountingEvent generalAccountingEvent, int lineIndex, ITaxCode taxCode, bool isTaxCollected, IDictionary<int, ITaxCode> taxCodes)
        {
            var line = LineAt(generalAccountingEvent, lineIndex);
            if (taxCode == null)
            {
                line.TaxTransaction = null;
                return;
            }
            var tax = Round(line.Amount.Value * (decimal)taxCode.Rate / 100m);
            line.TaxTransaction = TaxOf(taxCode, isTaxCollected, tax);
        }

        public void SetTaxLocally(IGeneralAccountingEvent generalAccountingEvent, int lineIndex, ITaxCode taxCode, bool isTaxCollected, decimal taxInclusiveAmount, IDictionary<int, ITaxCode> taxCodes)
        {
            var line = LineAt(generalAccountingEvent, lineIndex);
            if (taxCode == null)
            {
                line.Amount.Value = taxInclusiveAmount;
                line.TaxTransaction = null;
                return;
            }
            var rate = (decimal)taxCode.Rate;
            var tax = Round(taxInclusiveAmount * rate / (100m + rate));
            line.Amount.Value = taxInclusiveAmount - tax;
            line.TaxTransaction = TaxOf(taxCode, isTaxCollected, tax);
        }

        protected override GeneralAccountingEventObject Load(JObject row)
        {
            var generalJournal = Identify(new GeneralAccountingEventObject(), row);
            generalJournal.EventId = row.GetString("Description");
            generalJournal.DateOccurred = row.GetDate("DateOccurred") ?? default(DateTime);
            generalJournal.Memo = row.GetString("Memo");
            generalJournal.DateOccurredIs13Period = row.GetBool("DateOccurredIs13Period");
            generalJournal.CategoryId = row.GetInt("CategoryId");
            generalJournal.ForeignCurrencyId = row.GetInt("ForeignCurrencyId");
            generalJournal.CurrencyExchangeRate = NullableDecimal(row, "CurrencyExchangeRate");
            if (generalJournal.ForeignCurrencyId != null)
            {
                var currency = Rows.ById(Store, "Currency", generalJournal.ForeignCurrencyId);
                generalJournal.ForeignCurrencyCode = currency?.GetString("Code") ?? currency?.GetString("CurrencyCode");
            }

            foreach (var lineRow in Rows.Where(Store, "BusinessEventLine", "ParentId", generalJournal.Id))
            {
                var line = new GeneralAccountingEventLineObject
                {
                    Id = lineRow.GetInt("RecordId") ?? 0,
                    ChangeCtr = lineRow.GetBytes("ChangeCtr"),
                    IsCredit = lineRow.GetBool("IsCredit"),
                    Description = lineRow.GetString("Description"),
                    AccountId = lineRow.GetInt("AccountId"),
                    JobId = lineRow.GetInt("JobId"),
                    AmountForeign = NullableDecimal(lineRow, "AmountForeign"),
                    UnitCount = NullableDecimal(lineRow, "UnitCount")
                };
                line.Amount.Value = lineRow.GetDecimal("Amount");

                var taxRow = Rows.Where(Store, "TaxTransaction", "BusinessEventLineId", line.Id).FirstOrDefault();
                if (taxRow != null)
                {
                    var taxTransaction = new TaxTransactionObject(taxRow.GetInt("TaxCodeId"), taxRow.GetBool("IsCollected"));
                    foreach (var componentRow in Rows.Where(Store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value))
                        taxTransaction.Component.Add(new TaxTransactionComponentObject(componentRow.GetInt("TaxCodeId"), componentRow.GetDecimal("Amount")));
                    line.TaxTransaction = taxTransaction;
                }
                generalJournal.Lines.Add(line);
            }
            return generalJournal;
        }

        protected override void Validate(GeneralAccountingEventObject generalJournal, JObject existingRow, ValidationErrors errors)
        {
            if (existingRow != null)
                CheckLineVersions(generalJournal);

            if (generalJournal.DateOccurred == default(DateTime))
                errors.Add(ValidationCodes.ValueRequired, nameof(IGeneralAccountingEvent.DateOccurred), "The date is required.");
            if (!string.IsNullOrWhiteSpace(generalJournal.EventId)
                && ObjectRows.Any(r => r.GetInt("RecordId") != generalJournal.Id && string.Equals(r.GetString("Description"), generalJournal.EventId, StringComparison.OrdinalIgnoreCase)))
                errors.Add(ValidationCodes.DuplicateValue, nameof(IGeneralAccountingEvent.EventId), $"Another general journal has the number {generalJournal.EventId}.");
            if (generalJournal.ForeignCurrencyId != null)
            {
                if (Rows.ById(Store, "Currency", generalJournal.ForeignCurrencyId) == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IGeneralAccountingEvent.ForeignCurrencyId), $"There is no currency {generalJournal.ForeignCurrencyId}.");
                else if (generalJournal.CurrencyExchangeRate == null || generalJournal.CurrencyExchangeRate <= 0m)
                    errors.Add(ValidationCodes.ValueOutOfRange, nameof(IGeneralAccountingEvent.CurrencyExchangeRate), "A foreign currency journal needs a positive exchange rate.");
                else
                    foreach (var line in generalJournal.Lines.Where(l => l.AmountForeign != null))
                        line.Amount.Value = Round(line.AmountForeign.Value * generalJournal.CurrencyExchangeRate.Value);
            }
            if (generalJournal.CategoryId != null && Rows.ById(Store, "Category", generalJournal.CategoryId) == null)
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IGeneralAccountingEvent.CategoryId), $"There is no category {generalJournal.CategoryId}.");

            if (generalJournal.Lines.Count == 0)
            {
                errors.Add(ValidationCodes.JournalHasNoLines, nameof(IGeneralAccountingEvent.Lines), "A general journal needs lines.");
                return;
            }

            var linesValid = true;
            foreach (var line in generalJournal.Lines)
                linesValid &= ValidateLine(line, errors);

            if (linesValid)
            {
                var debits = generalJournal.Lines.Where(l => !l.IsCredit).Sum(LineTotal);
                var credits = generalJournal.Lines.Where(l => l.IsCredit).Sum(LineTotal);
                if (debits != credits)
                    errors.Add(ValidationCodes.JournalOutOfBalance, nameof(IGeneralAccountingEvent.Lines),
                        $"The journal is out of balance: debits {debits.ToString(CultureInfo.InvariantCulture)}, credits {credits.ToString(CultureInfo.InvariantCulture)}.");
            }
        }

        protected override void Write(GeneralAccountingEventObject generalJournal, JObject row, bool isNew)
        {
            var id = row.GetInt("RecordId").Value;
            if (string.IsNullOrWhiteSpace(generalJournal.EventId))
                generalJournal.EventId = NextJournalNumber();

            row.Set("Type", GeneralJournalEventType);
            row.Set("Description", generalJournal.EventId);
            row.Set("DateOccurred", generalJournal.DateOccurred);
            row.Set("Memo", generalJournal.Memo);
            row.Set("DateOccurredIs13Period", generalJournal.DateOccurredIs13Period);
            row.Set("CategoryId", generalJournal.CategoryId);
            row.Set("ForeignCurrencyId", generalJournal.ForeignCurrencyId);
            row.Set("CurrencyExchangeRate", generalJournal.ForeignCurrencyId == null ? null : generalJournal.CurrencyExchangeRate);

            var nextLineId = Math.Max(Store.NextId("BusinessEventLine"), generalJournal.Lines.Select(l => l.Id + 1).DefaultIfEmpty(1).Max());
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);

            var lineRows = new List<(IGeneralAccountingEventLine Line, JObject Row)>();
            foreach (var line in generalJournal.Lines)
            {
                var lineRow = new JObject { ["RecordId"] = line.Id > 0 ? line.Id : nextLineId++ };
                lineRow.Set("ChangeCtr", ChangeCounters.Next());
                lineRow.Set("ParentId", id);
                lineRow.Set("AccountId", line.AccountId);
                lineRow.Set("JobId", line.JobId);
                lineRow.Set("IsCredit", line.IsCredit);
                lineRow.Set("Amount", line.Amount.Value);
                lineRow.Set("Description", line.Description);
                lineRow.Set("AmountForeign", generalJournal.ForeignCurrencyId == null ? null : line.AmountForeign);
                lineRow.Set("UnitCount", line.UnitCount);
                Store.Insert("BusinessEventLine", lineRow);
                lineRows.Add((line, lineRow));

                if (line.TaxTransaction == null)
                    continue;
                var taxRow = Rows.New(Store, "TaxTransaction", false);
                taxRow.Set("BusinessEventLineId", lineRow.GetInt("RecordId"));
                taxRow.Set("TaxCodeId", line.TaxTransaction.TaxCodeId);
                taxRow.Set("IsCollected", line.TaxTransaction.IsCollected);
                foreach (var component in line.TaxTransaction.Component)
                {
                    var componentRow = Rows.New(Store, "TaxTransactionComponent", false);
                    componentRow.Set("TaxTransactionId", taxRow.GetInt("RecordId"));
                    componentRow.Set("TaxCodeId", component.TaxCodeId);
                    componentRow.Set("Amount", component.Amount.Value);
                }
            }

            Post(generalJournal, id, lineRows);
        }

        protected override void DeleteRows(JObject row)
        {
            var id = row.GetInt("RecordId").Value;
            EventRows.DeleteLines(Store, id);
            EventRows.DeleteJournalTransactions(Store, id);
        }

        private static GeneralAccountingEventLineObject LineAt(IGeneralAccountingEvent generalAccountingEvent, int lineIndex)
        {
            if (generalAccountingEvent == null)
                throw new ArgumentNullException(nameof(generalAccountingEvent));
            if (lineIndex < 0 || lineIndex >= generalAccountingEvent.Lines.Count)
                throw new ArgumentOutOfRangeException(nameof(lineIndex), lineIndex, "The journal has no such line.");
            return generalAccountingEvent.Lines[lineIndex] as GeneralAccountingEventLineObject
                   ?? throw new ArgumentException("The line was not made by this service.", nameof(lineIndex));
        }

        private static decimal? NullableDecimal(JObject row, string field)
            => row[field] == null || row[field].Type == JTokenType.Null ? (decimal?)null : row.GetDecimal(field);

        private static decimal Round(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

        private static TaxTransactionObject TaxOf(ITaxCode taxCode, bool isTaxCollected, decimal tax)
        {
            var taxTransaction = new TaxTransactionObject(taxCode.Id, isTaxCollected);
            taxTransaction.Component.Add(new TaxTransactionComponentObject(taxCode.Id, taxCode.CodeType == TaxCodeType.PaygTax ? -tax : tax));
            return taxTransaction;
        }

        private static decimal TaxOf(IGeneralAccountingEventLine line) => line.TaxTransaction?.Component.Sum(c => c.Amount.Value) ?? 0m;

        private static decimal LineTotal(IGeneralAccountingEventLine line) => line.Amount.Value + TaxOf(line);

        private void CheckLineVersions(GeneralAccountingEventObject generalJournal)
        {
            foreach (var line in generalJournal.Lines.Where(l => l.Id > 0))
            {
                var lineRow = Rows.ById(Store, "BusinessEventLine", line.Id);
                if (lineRow == null || lineRow.GetInt("ParentId") != generalJournal.Id)
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of general journal {generalJournal.EventId} was deleted since it was read.");
                if (!ChangeCounters.Same(lineRow.GetBytes("ChangeCtr"), line.ChangeCtr))
                    throw new HuxleyDataChangedConflictException($"Line {line.Id} of general journal {generalJournal.EventId} was changed since it was read.");
            }
        }

        private bool ValidateLine(IGeneralAccountingEventLine line, ValidationErrors errors)
        {
            var valid = true;
            if (line.AccountId == null)
            {
                errors.Add(ValidationCodes.ValueRequired, nameof(IGeneralAccountingEventLine.AccountId), "Each line needs an account.");
                valid = false;
            }
            else
            {
                var account = Rows.ById(Store, "Account", line.AccountId);
                if (account == null)
                {
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(IGeneralAccountingEventLine.AccountId), $"There is no account {line.AccountId}.");
                    valid = false;
                }
                else if (account.GetBool("IsHeader"))
                {
                    errors.Add(ValidationCodes.HeaderAccountNotAllowed, nameof(IGeneralAccountingEventLine.AccountId), "A header account cannot be used on a journal line.");
                    valid = false;
                }
            }
            if (line.JobId != null && Rows.ById(Store, "Job", line.JobId) == null)
            {
                errors.Add(ValidationCodes.ReferenceNotFound, nameof(IGeneralAccountingEventLine.JobId), $"There is no job {line.JobId}.");
                valid = false;
            }
            if (line.Amount.Value < 0m)
            {
                errors.Add(ValidationCodes.ValueOutOfRange, nameof(IGeneralAccountingEventLine.Amount), "A line amount cannot be negative.");
                valid = false;
            }
            if (line.TaxTransaction?.TaxCodeId != null && Rows.ById(Store, "TaxCode", line.TaxTransaction.TaxCodeId) == null)
            {
                errors.Add(ValidationCodes.ReferenceNotFound, "TaxCodeId", $"There is no tax code {line.TaxTransaction.TaxCodeId}.");
                valid = false;
            }
            return valid;
        }

        private string NextJournalNumber()
        {
            var last = ObjectRows
                .Select(r => JournalNumber.Match(r.GetString("Description") ?? string.Empty))
                .Where(m => m.Success)
                .Select(m => long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                .DefaultIfEmpty(0)
                .Max();
            return "GJ" + (last + 1).ToString("D6", CultureInfo.InvariantCulture);
        }

        /// <summary>Posts the journal: a journal transaction with a line per journal line and per tax amount.</summary>
        private void Post(GeneralAccountingEventObject generalJournal, int eventId, IEnumerable<(IGeneralAccountingEventLine Line, JObject Row)> lines)
        {
            var transactionId = EventRows.NewJournalTransaction(Store, SourceJournalType.General, generalJournal.DateOccurred, generalJournal.Memo, eventId);

            foreach (var (line, _) in lines)
            {
                AddJournalLine(transactionId, line.AccountId, line.JobId, line.Amount.Value, line.IsCredit, line.Description);

                var tax = TaxOf(line);
                if (line.TaxTransaction?.TaxCodeId == null || tax == 0m)
                    continue;
                var taxAccountEntity = line.TaxTransaction.IsCollected ? "TaxCodeCollectedAccount" : "TaxCodePaidAccount";
                var taxAccountId = Rows.Where(Store, taxAccountEntity, "TaxCodeId", line.TaxTransaction.TaxCodeId.Value).FirstOrDefault()?.GetInt("AccountRecordId");
                if (taxAccountId != null)
                    AddJournalLine(transactionId, taxAccountId, line.JobId, Math.Abs(tax), tax > 0m ? line.IsCredit : !line.IsCredit, line.Description);
            }
        }

        private void AddJournalLine(int transactionId, int? accountId, int? jobId, decimal amount, bool isCredit, string description)
            => EventRows.AddJournalLine(Store, transactionId, accountId, jobId, amount, isCredit, description);
    }
}
