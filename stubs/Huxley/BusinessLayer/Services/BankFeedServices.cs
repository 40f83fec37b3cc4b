// Stand-in for Huxley's bank feed services: importing a bank feed message and auto approving new feed transactions.
// Rows read and written:
//   BankFeedAccount     {RecordId, Uid, ChangeCtr, AccountId (the bank account), FeedId (the feed's id at the bank feeds
//                        service), FinancialInstitutionName, BankNumber, BankAccountNumber, BankAccountName, ...} (read)
//   BankFeedTransaction {RecordId, Uid, ChangeCtr, BankFeedAccountId, TransactionId (the bank's), StatementDate (the
//                        message's balance date, else the transaction's), Date, Description, Reference, TransactionCode,
//                        Amount (positive), IsCredit (money in), Status: 1 new / 2 reconciled, BusinessEventId (the matched
//                        transaction), MatchingType (how it was approved)} (written)
//   JournalLine         Cleared: true on the bank account's line of a transaction an approval matched
// Auto approval (when the CompanyPreference row's BankFeedsAutoApproval is true) matches each new feed transaction to a
// spend money (money out) or receive money (money in) of the feed's account with the same date and total that no
// other feed transaction is matched to.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities.Extensions;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class BankFeedsInsertTransactionContainerService : IBankFeedsInsertTransactionContainerService
    {
        private readonly CompanyFile _companyFile;

        public BankFeedsInsertTransactionContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public int InsertBankFeedTransactions(BankFeedImportObject bankFeedImportObject)
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
            {
                var errors = new ValidationErrors(bankFeedImportObject);
                var feedAccount = BankFeeds.FeedAccount(store, bankFeedImportObject?.FeedId);
                if (feedAccount == null)
                    errors.Add(ValidationCodes.ReferenceNotFound, nameof(BankFeedImportObject.FeedId), $"The company file has no bank feed {bankFeedImportObject?.FeedId}.");
                else if (!string.Equals(feedAccount.GetString("FinancialInstitutionName"), bankFeedImportObject.Account?.InstitutionName?.Trim(), StringComparison.OrdinalIgnoreCase))
                    errors.Add(ValidationCodes.BankFeedInvalidInstitutionName, nameof(BankFeedImportAccount.InstitutionName), $"The bank feed {bankFeedImportObject.FeedId} is not from {bankFeedImportObject.Account?.InstitutionName}.");
                errors.ThrowIfAny();

                var feedAccountId = feedAccount.GetInt("RecordId").Value;
                var held = new HashSet<string>(Rows.Where(store, "BankFeedTransaction", "BankFeedAccountId", feedAccountId).Select(r => r.GetString("TransactionId")));
                var inserted = 0;
                foreach (var transaction in bankFeedImportObject.Account.Transactions ?? new List<IBankFeedImportTransaction>())
                {
                    if (!held.Add(transaction.TransactionId))
                        continue;
                    var row = Rows.New(store, "BankFeedTransaction");
                    row.Set("Uid", Guid.NewGuid());
                    row.Set("BankFeedAccountId", feedAccountId);
                    row.Set("TransactionId", transaction.TransactionId);
                    row.Set("StatementDate", bankFeedImportObject.Account.BalanceDate ?? transaction.Date);
                    row.Set("Date", transaction.Date);
                    row.Set("Description", transaction.Description);
                    row.Set("Reference", transaction.Reference);
                    row.Set("TransactionCode", transaction.TransactionCode);
                    row.Set("Amount", transaction.Amount);
                    row.Set("IsCredit", transaction.IsCredit);
                    row.Set("Status", (int)FeedTransactionStatus.New);
                    inserted++;
                }
                store.Save();
                return inserted;
            }
        }
    }

    internal sealed class BankFeedsMatchTransactionContainerService : IBankFeedsMatchTransactionContainerService
    {
        private const int MatchedToExisting = 1;

        private readonly CompanyFile _companyFile;

        public BankFeedsMatchTransactionContainerService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public BankFeedsMatchTransactionResult MatchAndApproveTransactions(IEnumerable<int> bankFeedTransactionIds, string bankFeedTranslatorAccountId)
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
            {
                if (!(store.Rows("CompanyPreference").FirstOrDefault()?.GetBool("BankFeedsAutoApproval") ?? false))
                    return null;
                var feedAccount = BankFeeds.FeedAccount(store, bankFeedTranslatorAccountId)
                    ?? throw new HuxleyApplicationException(ExceptionCode.huxleyError_RecordNotFound, $"The company file has no bank feed {bankFeedTranslatorAccountId}.");
                var accountId = feedAccount.GetInt("AccountId");
                var ids = bankFeedTransactionIds?.ToList();
                var matchedEvents = new HashSet<int?>(store.Rows("BankFeedTransaction").Select(r => r.GetInt("BusinessEventId")).Where(id => id != null));

                var lines = new List<BankFeedJournalLine>();
                foreach (var transaction in Rows.Where(store, "BankFeedTransaction", "BankFeedAccountId", feedAccount.GetInt("RecordId").Value)
                             .Where(r => r.GetInt("Status") == (int)FeedTransactionStatus.New && (ids == null || ids.Contains(r.GetInt("RecordId").Value))).ToList())
                {
                    var eventType = transaction.GetBool("IsCredit") ? BusinessEventOfType.Receipt : BusinessEventOfType.Spend;
                    var match = store.Rows("BusinessEvent").FirstOrDefault(e => e.GetInt("Type") == (int)eventType && e.GetInt("AccountId") == accountId
                        && e.GetDate("DateOccurred")?.Date == transaction.GetDate("Date")?.Date && e.GetDecimal("CachedAmount") + e.GetDecimal("CachedTaxAmount") == transaction.GetDecimal("Amount")
                        && !matchedEvents.Contains(e.GetInt("RecordId")));
                    if (match == null)
                        continue;
                    var eventId = match.GetInt("RecordId").Value;
                    matchedEvents.Add(eventId);
                    transaction.Set("BusinessEventId", eventId);
                    transaction.Set("Status", (int)FeedTransactionStatus.Reconciled);
                    transaction.Set("MatchingType", MatchedToExisting);
                    transaction.Set("ChangeCtr", ChangeCounters.Next());
                    foreach (var journal in Rows.Where(store, "JournalTransaction", "BusinessEventId", eventId))
                        foreach (var journalLine in Rows.Where(store, "JournalLine", "JournalTransactionRecordId", journal.GetInt("RecordId").Value).Where(l => l.GetInt("AccountRecordId") == accountId))
                            journalLine.Set("Cleared", true);
                    lines.Add(new BankFeedJournalLine { BankFeedTransactionId = transaction.GetInt("RecordId").Value, BusinessEventId = eventId, MatchingType = MatchedToExisting });
                }
                store.Save();
                return new BankFeedsMatchTransactionResult { ObjectContainer = new BankFeedsMatchTransactionContainer { BankFeedJournalLines = lines } };
            }
        }
    }

    internal static class BankFeeds
    {
        /// <summary>The BankFeedAccount row of the feed; null for none.</summary>
        public static JObject FeedAccount(CompanyFileStore store, string feedId)
            => string.IsNullOrWhiteSpace(feedId) ? null : store.Rows("BankFeedAccount").FirstOrDefault(r => string.Equals(r.GetString("FeedId"), feedId.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
