// Stand-in for Huxley's bank feed import objects (a bank feed message as the bank feeds service hands it to a company
// file), the service that inserts them, and the service that matches and approves new bank feed transactions.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>A transaction of a bank feed message: a positive amount, money in when IsCredit.</summary>
    public interface IBankFeedImportTransaction
    {
        string TransactionId { get; }

        DateTime Date { get; }

        decimal Amount { get; }

        bool IsCredit { get; }

        string Description { get; }

        int TransactionCode { get; }

        string Reference { get; }
    }
}

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BankFeedImportObject
    {
        public string FeedId { get; set; }

        public string ConsumerId { get; set; }

        public string MessageId { get; set; }

        public BankFeedImportAccount Account { get; set; }
    }

    public class BankFeedImportAccount
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public string BSB { get; set; }

        public string Type { get; set; }

        public string InstitutionName { get; set; }

        public string Currency { get; set; }

        public string Country { get; set; }

        public DateTime? BalanceDate { get; set; }

        public decimal? Balance { get; set; }

        public List<IBankFeedImportTransaction> Transactions { get; set; }
    }

    public class BankFeedImportTransaction : IBankFeedImportTransaction
    {
        public string TransactionId { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }

        public bool IsCredit { get; set; }

        public string Description { get; set; }

        public int TransactionCode { get; set; }

        public string Reference { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IBankFeedsInsertTransactionContainerService
    {
        /// <summary>Adds the message's transactions that its feed does not hold yet; the number added. A feed the
        /// company file has no bank feed account for, or an institution that is not the feed's, is a HuxleyValidationException.</summary>
        int InsertBankFeedTransactions(BankFeedImportObject bankFeedImportObject);
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A bank feed transaction approved against a business event, and how it was matched (1 matched to an
    /// existing transaction, 2 a custom rule, 3 a transaction created to match).</summary>
    public class BankFeedJournalLine
    {
        public int BankFeedTransactionId { get; set; }

        public int BusinessEventId { get; set; }

        public int? MatchingType { get; set; }
    }

    public class BankFeedsMatchTransactionContainer
    {
        public IEnumerable<BankFeedJournalLine> BankFeedJournalLines { get; set; }
    }

    public class BankFeedsMatchTransactionResult
    {
        public BankFeedsMatchTransactionContainer ObjectContainer { get; set; }
    }

    public interface IBankFeedsMatchTransactionContainerService
    {
        /// <summary>Matches the new transactions of the feed (all of them when bankFeedTransactionIds is null) to the
        /// spend and receive money of its account and approves the matches; null when the company file does not auto
        /// approve (its preferences' BankFeedsAutoApproval). An unknown feed is a HuxleyApplicationException.</summary>
        BankFeedsMatchTransactionResult MatchAndApproveTransactions(IEnumerable<int> bankFeedTransactionIds, string bankFeedTranslatorAccountId);
    }
}
