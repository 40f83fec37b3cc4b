// Stand-in for Huxley's presentation banking reports: the bank reconciliation report data of accounts as of a date.
// Rows read: Account {Identifier, AccountName, AccountNumber, AcctType, ConversionOpeningBalance, LastReconcileDate},
// JournalLine {AccountRecordId, Amount, IsCredit, Cleared} of JournalTransaction {DateOccurred, EventIdentifier,
// Description, BusinessEventId}, and the payee (Card) of the business event.
// Per account it gives a row of its reconciled balance (the opening balance and the cleared lines up to the date) and
// a row per uncleared line up to the date; the rows' GroupAmount adds up to the account's balance on the date.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.BusinessLayer;
using VALNEVIK.Huxley.BusinessLayer.Services;
using VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Banking;
using VALNEVIK.Huxley.Data;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.Presentation.API.Reporting.Reports.Banking
{
    /// <summary>The kind of a bank reconciliation row: ChequeDeposit is money paid out that the bank has not cleared
    /// (a cheque not yet deposited by its payee), ChequeWithdrawal money paid in that it has not cleared, ReconciledBalance
    /// the balance cleared so far.</summary>
    public enum ReconcilationReportDataType
    {
        ChequeDeposit = 1,
        ChequeWithdrawal = 2,
        ReconciledBalance = 3
    }

    /// <summary>A row of the bank reconciliation report of an account.</summary>
    public interface IRptReconciliation
    {
        string AccountIdentifier { get; }

        string AcountName { get; }

        /// <summary>The first digit of the account's number (its type: 1 asset, 2 liability, ...).</summary>
        short AccountNumberPrefix { get; }

        DateTime? BankStatementDate { get; }

        DateTime? LastReconciledDate { get; }

        /// <summary>The account's reconciled balance.</summary>
        decimal? OpeningBalance { get; }

        ReconcilationReportDataType ReconcileType { get; }

        string Identifier { get; }

        DateTime? DateOccurred { get; }

        string MemoOrPayee { get; }

        decimal? Deposit { get; }

        decimal? Withdraw { get; }

        /// <summary>What the row adds to the account's balance on the date.</summary>
        decimal? GroupAmount { get; }
    }
}

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationBankingReportsService
    {
        /// <summary>The reconciliation rows of the accounts as of the date (the bank statement date).</summary>
        IEnumerable<IRptReconciliation> GetReconciliation(List<int> accountIds, DateTime asOfDate, bool includeReconciledTransactions);
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class PresentationBankingReportsService : Presentation.API.IPresentationBankingReportsService
    {
        private readonly CompanyFile _companyFile;

        public PresentationBankingReportsService(CompanyFile companyFile)
        {
            _companyFile = companyFile;
        }

        public IEnumerable<IRptReconciliation> GetReconciliation(List<int> accountIds, DateTime asOfDate, bool includeReconciledTransactions)
        {
            var store = _companyFile.Store;
            lock (store.SyncRoot)
                return accountIds.SelectMany(id => Reconciliation(store, Rows.ById(store, "Account", id), asOfDate.Date, includeReconciledTransactions)).ToList();
        }

        private static IEnumerable<IRptReconciliation> Reconciliation(CompanyFileStore store, JObject account, DateTime asOfDate, bool includeReconciled)
        {
            if (account == null)
                yield break;
            var accountId = account.GetInt("RecordId").Value;
            var debitAdds = new[] { AccountType.Asset, AccountType.CostOfSales, AccountType.Expense, AccountType.OtherExpense }.Contains((AccountType)(account.GetInt("AcctType") ?? 0));
            var lines = Rows.Where(store, "JournalLine", "AccountRecordId", accountId)
                .Select(l => new { Line = l, Transaction = Rows.ById(store, "JournalTransaction", l.GetInt("JournalTransactionRecordId")) })
                .Where(x => x.Transaction != null && x.Transaction.GetDate("DateOccurred")?.Date <= asOfDate)
                .ToList();
            decimal Signed(JObject line) => debitAdds == line.GetBool("IsCredit") ? -line.GetDecimal("Amount") : line.GetDecimal("Amount");

            var reconciledBalance = account.GetDecimal("ConversionOpeningBalance") + lines.Where(x => x.Line.GetBool("Cleared")).Sum(x => Signed(x.Line));
            var lastReconciled = account.GetDate("LastReconcileDate");
            Row Start(ReconcilationReportDataType type) => new Row
            {
                AccountIdentifier = account.GetString("Identifier"),
                AcountName = account.GetString("AccountName"),
                AccountNumberPrefix = (short)(account.GetInt("AcctType") ?? 0),
                BankStatementDate = asOfDate,
                LastReconciledDate = lastReconciled,
                OpeningBalance = reconciledBalance,
                ReconcileType = type
            };

            var balanceRow = Start(ReconcilationReportDataType.ReconciledBalance);
            balanceRow.DateOccurred = lastReconciled ?? asOfDate;
            balanceRow.MemoOrPayee = "Reconciled balance";
            balanceRow.GroupAmount = reconciledBalance;
            yield return balanceRow;

            foreach (var x in lines.Where(x => includeReconciled || !x.Line.GetBool("Cleared")).OrderBy(x => x.Transaction.GetDate("DateOccurred")))
            {
                var amount = Signed(x.Line);
                var row = Start(amount < 0m ? ReconcilationReportDataType.ChequeDeposit : ReconcilationReportDataType.ChequeWithdrawal);
                row.Identifier = x.Transaction.GetString("EventIdentifier");
                row.DateOccurred = x.Transaction.GetDate("DateOccurred");
                row.MemoOrPayee = Payee(store, x.Transaction) ?? x.Transaction.GetString("Description");
                row.Deposit = amount > 0m ? amount : (decimal?)null;
                row.Withdraw = amount < 0m ? -amount : (decimal?)null;
                row.GroupAmount = x.Line.GetBool("Cleared") ? 0m : amount;
                yield return row;
            }
        }

        private static string Payee(CompanyFileStore store, JObject transaction)
        {
            var card = Rows.ById(store, "Card", Rows.ById(store, "BusinessEvent", transaction.GetInt("BusinessEventId"))?.GetInt("CardId"));
            return card == null ? null : card.GetString("CompanyName") ?? $"{card.GetString("Name")}, {card.GetString("Name2")}";
        }

        private sealed class Row : IRptReconciliation
        {
            public string AccountIdentifier { get; set; }

            public string AcountName { get; set; }

            public short AccountNumberPrefix { get; set; }

            public DateTime? BankStatementDate { get; set; }

            public DateTime? LastReconciledDate { get; set; }

            public decimal? OpeningBalance { get; set; }

            public ReconcilationReportDataType ReconcileType { get; set; }

            public string Identifier { get; set; }

            public DateTime? DateOccurred { get; set; }

            public string MemoOrPayee { get; set; }

            public decimal? Deposit { get; set; }

            public decimal? Withdraw { get; set; }

            public decimal? GroupAmount { get; set; }
        }
    }
}
