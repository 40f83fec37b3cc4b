// Stand-in support for the services of business events (the company file's BusinessEvent rows): the tax of their
// lines and their posting to journal transactions.
//   BusinessEventLine       {RecordId, ChangeCtr, ParentId, Type, AccountId, JobId, IsCredit, Amount (tax exclusive),
//                            Description, UnitCount}
//   TaxTransaction          {RecordId, BusinessEventLineId, TaxCodeId, IsCollected}         (per line with a tax code)
//   TaxTransactionComponent {RecordId, TaxTransactionId, TaxCodeId, Amount}                 (the line's tax)
//   JournalTransaction      {RecordId, ChangeCtr, JournalType, DateOccurred, DatePosted, Description, BusinessEventId}
//   JournalLine             {RecordId, ChangeCtr, JournalTransactionRecordId, AccountRecordId, JobId, Amount, IsCredit,
//                            Description, Cleared: false}
//   BusinessEvent of an invoice (Type 6) or a bill (Type 7): {RecordId, Uid, Type, CardId, DateOccurred, TermsId,
//                            CachedAmount, CachedTaxAmount, AppliedAmount, AllocatedAmount} (read for the cards' past due)
// Tax is the amount times the code's rate, rounded to cents; a withholding (PAYG) tax is negative.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal static class EventRows
    {
        public static decimal Round(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

        /// <summary>The tax of a tax exclusive amount under the code.</summary>
        public static TaxTransactionObject TaxExclusive(ITaxCode taxCode, bool isCollected, decimal amount)
            => TaxOf(taxCode, isCollected, Round(amount * (decimal)taxCode.Rate / 100m));

        /// <summary>The tax part of a tax inclusive amount under the code.</summary>
        public static decimal TaxPartOf(ITaxCode taxCode, decimal taxInclusiveAmount)
        {
            var rate = (decimal)taxCode.Rate;
            return Round(taxInclusiveAmount * rate / (100m + rate));
        }

        public static TaxTransactionObject TaxOf(ITaxCode taxCode, bool isCollected, decimal tax)
        {
            var taxTransaction = new TaxTransactionObject(taxCode.Id, isCollected);
            taxTransaction.Component.Add(new TaxTransactionComponentObject(taxCode.Id, taxCode.CodeType == TaxCodeType.PaygTax ? -tax : tax));
            return taxTransaction;
        }

        public static decimal TaxTotal(ITaxTransaction taxTransaction) => taxTransaction?.Component.Sum(c => c.Amount.Value) ?? 0m;

        public static decimal? NullableDecimal(JObject row, string field)
            => row[field] == null || row[field].Type == JTokenType.Null ? (decimal?)null : row.GetDecimal(field);

        public static ITaxTransaction LoadTax(CompanyFileStore store, int lineId)
        {
            var taxRow = Rows.Where(store, "TaxTransaction", "BusinessEventLineId", lineId).FirstOrDefault();
            if (taxRow == null)
                return null;
            var taxTransaction = new TaxTransactionObject(taxRow.GetInt("TaxCodeId"), taxRow.GetBool("IsCollected"));
            foreach (var componentRow in Rows.Where(store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value))
                taxTransaction.Component.Add(new TaxTransactionComponentObject(componentRow.GetInt("TaxCodeId"), componentRow.GetDecimal("Amount")));
            return taxTransaction;
        }

        public static void WriteTax(CompanyFileStore store, int lineId, ITaxTransaction taxTransaction)
        {
            if (taxTransaction == null)
                return;
            var taxRow = Rows.New(store, "TaxTransaction", false);
            taxRow.Set("BusinessEventLineId", lineId);
            taxRow.Set("TaxCodeId", taxTransaction.TaxCodeId);
            taxRow.Set("IsCollected", taxTransaction.IsCollected);
            foreach (var component in taxTransaction.Component)
            {
                var componentRow = Rows.New(store, "TaxTransactionComponent", false);
                componentRow.Set("TaxTransactionId", taxRow.GetInt("RecordId"));
                componentRow.Set("TaxCodeId", component.TaxCodeId);
                componentRow.Set("Amount", component.Amount.Value);
            }
        }

        /// <summary>Deletes the event's lines and their tax rows.</summary>
        public static void DeleteLines(CompanyFileStore store, int eventId)
        {
            foreach (var lineRow in Rows.Where(store, "BusinessEventLine", "ParentId", eventId).ToList())
            {
                foreach (var taxRow in Rows.Where(store, "TaxTransaction", "BusinessEventLineId", lineRow.GetInt("RecordId").Value).ToList())
                {
                    Rows.DeleteWhere(store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value);
                    store.Delete("TaxTransaction", taxRow);
                }
                store.Delete("BusinessEventLine", lineRow);
            }
        }

        public static void DeleteJournalTransactions(CompanyFileStore store, int eventId)
        {
            foreach (var transaction in Rows.Where(store, "JournalTransaction", "BusinessEventId", eventId).ToList())
            {
                Rows.DeleteWhere(store, "JournalLine", "JournalTransactionRecordId", transaction.GetInt("RecordId").Value);
                store.Delete("JournalTransaction", transaction);
            }
        }

        /// <summary>A new journal transaction of the event; its record id.</summary>
        public static int NewJournalTransaction(CompanyFileStore store, SourceJournalType journalType, DateTime dateOccurred, string description, int eventId)
        {
            var transaction = Rows.New(store, "JournalTransaction");
            transaction.Set("JournalType", (int)journalType);
            transaction.Set("DateOccurred", dateOccurred);
            transaction.Set("DatePosted", DateTime.Now);
            transaction.Set("Description", description);
            transaction.Set("BusinessEventId", eventId);
            return transaction.GetInt("RecordId").Value;
        }

        public static void AddJournalLine(CompanyFileStore store, int transactionId, int? accountId, int? jobId, decimal amount, bool isCredit, string description)
        {
            if (amount < 0m)
            {
                amount = -amount;
                isCredit = !isCredit;
            }
            var journalLine = Rows.New(store, "JournalLine");
            journalLine.Set("JournalTransactionRecordId", transactionId);
            journalLine.Set("AccountRecordId", accountId);
            journalLine.Set("JobId", jobId);
            journalLine.Set("Amount", amount);
            journalLine.Set("IsCredit", isCredit);
            journalLine.Set("Description", description);
            journalLine.Set("Cleared", false);
        }

        /// <summary>The account a tax code's tax collected (or paid) goes to; null for none.</summary>
        public static int? TaxAccountOf(CompanyFileStore store, int taxCodeId, bool isCollected)
            => Rows.Where(store, isCollected ? "TaxCodeCollectedAccount" : "TaxCodePaidAccount", "TaxCodeId", taxCodeId).FirstOrDefault()?.GetInt("AccountRecordId");

        /// <summary>The next number after the largest of the numbers (a prefix then digits, or digits) in use; first when none.</summary>
        public static string NextNumber(IEnumerable<string> numbersInUse, string prefix, int width, long first = 1)
        {
            var last = numbersInUse
                .Where(n => n != null && n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && n.Length > prefix.Length && n.Skip(prefix.Length).All(char.IsDigit))
                .Select(n => long.Parse(n.Substring(prefix.Length), System.Globalization.CultureInfo.InvariantCulture))
                .DefaultIfEmpty(first - 1)
                .Max();
            return prefix + (last + 1).ToString(new string('0', width), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
