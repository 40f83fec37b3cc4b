// Stand-in support for the services of business events (the company file's BusinessEvent rows): the tax of their
// lines and their posting to journal transactions.
//   BusinessEventLine       {RecordId, ChangeCtr, ParentId, Type, AccountId, JobId, IsCredit, Amount (tax exclusive),
//                            Description, UnitCount}
//   TaxTransaction          {RecordId, BusinessEventLineId (a sale order's, quote's or purchase order's line: SaleOrderLineId,
//                            SaleQuoteLineId, PurchaseOrderLineId), TaxCodeId, IsCollected}  (per line with a tax code)
//   TaxTransactionComponent {RecordId, TaxTransactionId, TaxCodeId, Amount}                 (the line's tax; a foreign
//                            currency sale's also AmountForeign, the tax in its currency)
//   JournalTransaction      {RecordId, Uid, ChangeCtr, JournalType, DateOccurred, DatePosted, LastModified, Description,
//                            BusinessEventId, EventIdentifier (the event's number), Is13Period, AuditOperationType: 1 (insert)}
//   JournalLine             {RecordId, ChangeCtr, JournalTransactionRecordId, AccountRecordId, JobId, Amount, IsCredit,
//                            Description, Cleared: false}
//   AccountBalance          {RecordId, AccountRecordId, CurrentBalance}
//   AccountRegister         {RecordId, Uid, ChangeCtr, AccountId, Year, Month (calendar), Activity, Adjustment,
//                            Activity13Period, Adjustment13Period}
// A journal line moves its account's balance and its register row of the month: a debit adds to an asset, cost of sales,
// expense or other expense account and takes from the others, a credit the other way (the signs of the category register);
// deleting a journal transaction moves them back.
//   BusinessEvent of an invoice (Type 6) or a bill (Type 7): {RecordId, Uid, Type, CardId, DateOccurred, TermsId,
//                            CachedAmount, CachedTaxAmount, AppliedAmount, AllocatedAmount} (read for the cards' past due)
// Tax is the amount times the code's rate, rounded to cents; a withholding (PAYG) tax is negative.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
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

        /// <summary>The tax of a line; lineField names the line in the TaxTransaction row (a sale order's or quote's line: SaleOrderLineId, SaleQuoteLineId, PurchaseOrderLineId).</summary>
        public static ITaxTransaction LoadTax(CompanyFileStore store, int lineId, string lineField = "BusinessEventLineId")
        {
            var taxRow = Rows.Where(store, "TaxTransaction", lineField, lineId).FirstOrDefault();
            if (taxRow == null)
                return null;
            var taxTransaction = new TaxTransactionObject(taxRow.GetInt("TaxCodeId"), taxRow.GetBool("IsCollected"));
            foreach (var componentRow in Rows.Where(store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value))
                taxTransaction.Component.Add(new TaxTransactionComponentObject(componentRow.GetInt("TaxCodeId"), componentRow.GetDecimal("Amount"))
                {
                    AmountForeign = NullableDecimal(componentRow, "AmountForeign")
                });
            return taxTransaction;
        }

        public static void WriteTax(CompanyFileStore store, int lineId, ITaxTransaction taxTransaction, string lineField = "BusinessEventLineId")
        {
            if (taxTransaction == null)
                return;
            var taxRow = Rows.New(store, "TaxTransaction", false);
            taxRow.Set(lineField, lineId);
            taxRow.Set("TaxCodeId", taxTransaction.TaxCodeId);
            taxRow.Set("IsCollected", taxTransaction.IsCollected);
            foreach (var component in taxTransaction.Component)
            {
                var componentRow = Rows.New(store, "TaxTransactionComponent", false);
                componentRow.Set("TaxTransactionId", taxRow.GetInt("RecordId"));
                componentRow.Set("TaxCodeId", component.TaxCodeId);
                componentRow.Set("Amount", component.Amount.Value);
                if (component.AmountForeign != null)
                    componentRow.Set("AmountForeign", component.AmountForeign);
            }
        }

        /// <summary>Deletes the event's lines and their tax rows (of another kind of parent: its line entity, the line's parent
        /// field and the field the tax rows name the line in).</summary>
        public static void DeleteLines(CompanyFileStore store, int eventId, string lineEntity = "BusinessEventLine", string parentField = "ParentId", string taxLineField = "BusinessEventLineId")
        {
            foreach (var lineRow in Rows.Where(store, lineEntity, parentField, eventId).ToList())
            {
                foreach (var taxRow in Rows.Where(store, "TaxTransaction", taxLineField, lineRow.GetInt("RecordId").Value).ToList())
                {
                    Rows.DeleteWhere(store, "TaxTransactionComponent", "TaxTransactionId", taxRow.GetInt("RecordId").Value);
                    store.Delete("TaxTransaction", taxRow);
                }
                store.Delete(lineEntity, lineRow);
            }
        }

        public static void DeleteJournalTransactions(CompanyFileStore store, int eventId)
        {
            foreach (var transaction in Rows.Where(store, "JournalTransaction", "BusinessEventId", eventId).ToList())
            {
                foreach (var journalLine in Rows.Where(store, "JournalLine", "JournalTransactionRecordId", transaction.GetInt("RecordId").Value).ToList())
                {
                    Book(store, transaction, journalLine.GetInt("AccountRecordId"), journalLine.GetDecimal("Amount"), !journalLine.GetBool("IsCredit"));
                    store.Delete("JournalLine", journalLine);
                }
                store.Delete("JournalTransaction", transaction);
            }
        }

        /// <summary>A new journal transaction of the event, numbered as the event; its record id.</summary>
        public static int NewJournalTransaction(CompanyFileStore store, SourceJournalType journalType, DateTime dateOccurred, string description, int eventId)
        {
            var businessEvent = Rows.ById(store, "BusinessEvent", eventId);
            var transaction = Rows.New(store, "JournalTransaction");
            transaction.Set("Uid", Guid.NewGuid());
            transaction.Set("JournalType", (int)journalType);
            transaction.Set("DateOccurred", dateOccurred);
            transaction.Set("DatePosted", DateTime.Now);
            transaction.Set("LastModified", DateTime.Now);
            transaction.Set("Description", description);
            transaction.Set("BusinessEventId", eventId);
            transaction.Set("EventIdentifier", businessEvent?.GetString("Description"));
            transaction.Set("Is13Period", businessEvent?.GetBool("DateOccurredIs13Period") ?? false);
            transaction.Set("AuditOperationType", (int)SecurityAuditJournalTransactionOperationType.Insert);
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
            Book(store, Rows.ById(store, "JournalTransaction", transactionId), accountId, amount, isCredit);
        }

        /// <summary>Moves the account's balance and its register row of the transaction's month by a debit or credit.</summary>
        private static void Book(CompanyFileStore store, JObject transaction, int? accountId, decimal amount, bool isCredit)
        {
            var account = Rows.ById(store, "Account", accountId);
            if (account == null)
                return;
            var debitAdds = new[] { AccountType.Asset, AccountType.CostOfSales, AccountType.Expense, AccountType.OtherExpense }.Contains((AccountType)(account.GetInt("AcctType") ?? 0));
            var change = debitAdds == isCredit ? -amount : amount;

            var balance = Rows.Where(store, "AccountBalance", "AccountRecordId", accountId.Value).FirstOrDefault();
            if (balance == null)
            {
                balance = Rows.New(store, "AccountBalance", false);
                balance.Set("AccountRecordId", accountId);
            }
            balance.Set("CurrentBalance", balance.GetDecimal("CurrentBalance") + change);

            var date = transaction.GetDate("DateOccurred").Value;
            var register = Rows.Where(store, "AccountRegister", "AccountId", accountId.Value).FirstOrDefault(r => r.GetInt("Year") == date.Year && r.GetInt("Month") == date.Month);
            if (register == null)
            {
                register = Rows.New(store, "AccountRegister");
                register.Set("Uid", Guid.NewGuid());
                register.Set("AccountId", accountId);
                register.Set("Year", date.Year);
                register.Set("Month", date.Month);
            }
            var activity = transaction.GetBool("Is13Period") ? "Activity13Period" : "Activity";
            register.Set(activity, register.GetDecimal(activity) + change);
            register.Set("ChangeCtr", ChangeCounters.Next());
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
