/*
 * Serves Statement queries from bank feed transactions. A static table maps OData property paths
 * to database fields, with joins or value converters where needed. GetEntities fetches rows as
 * StatemenDto and turns each into a Statement, resolving its account through account links read in
 * the same adapter session. Single lookups match on the bank feed transaction Uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class StatementQueryHelperEx : QueryHelperEx<Statement>
    {
        public StatementQueryHelperEx(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter)
        {
        }

        static StatementQueryHelperEx()
        {
            PropertyMapCache[GetFullODataPropertyPathName(i => i.UID)] = new PropertyMapEntry(BankFeedTransactionFields.Uid, false, false);
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Date)] = new PropertyMapEntry(BankFeedTransactionFields.Date, false, false);
            // Filtering on Account.UID needs a left join from the bank feed account to Account, so
            // rows without a linked account are not dropped by the join itself.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Account.UID)] = new PropertyMapEntry(AccountFields.Uid, (QueryFactory factory, IJoinOperand query) => query.LeftJoin(factory.Account).On(AccountFields.RecordId == BankFeedAccountFields.AccountId));
            // An incoming status string is parsed into a StatementStatus and then mapped to the
            // stored feed transaction status.
            PropertyMapCache[GetFullODataPropertyPathName(i => i.Status)] = new PropertyMapEntry(BankFeedTransactionFields.Status, o => ((StatementStatus)Converters.StringToEnum<StatementStatus>().Invoke(o)).MapToFeedTransactionStatus());
            PropertyMapCache[GetFullODataPropertyPathName(i => i.IsCredit)] = new PropertyMapEntry(BankFeedTransactionFields.IsCredit, false, false);
        }

        protected override IEnumerable<Statement> GetEntities(ApiCompanyFile apiCompanyFile, SD.LLBLGen.Pro.ORMSupportClasses.IPredicate filterPredicate)
        {
            IEnumerable<StatemenDto> statementDecoupled;
            Dictionary<int, AccountLink> accountLinks;

            using (var adapter = new Common.ApiAdapter(apiCompanyFile))
            {
                // ToList runs the query while the adapter is still open. The Select below is only
                // enumerated after disposal.
                statementDecoupled = adapter.FetchQuery<StatemenDto>(this.GetEntitiesQuery(filterPredicate)).ToList();
                accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
            }

            // The projection is lazy. An AccountId missing from accountLinks raises
            // KeyNotFoundException when the result is enumerated.
            return statementDecoupled.Select(x => new Statement
            {
                UID = x.UID,
                StatementDate = x.StatementDate,
                Date = x.Date,
                Description = !string.IsNullOrEmpty(x.TextField) ? x.TextField : x.Description,
                Account = accountLinks[x.AccountId],
                Amount = x.Amount,
                IsCredit = x.IsCredit,
                SourceTransactions = x.SourceTransactionUid != null ? new List<SourceTransaction>() { new SourceTransaction() { UID = x.SourceTransactionUid.Value, TransactionType = x.SourceTransactionType.Value.TransactionTypeForBusinessEvent() } } : null,
                Status = x.Status.MapToStatementStatus(),
                Reference = x.Reference,
                RowVersion = x.ChangeCtr.ToLong()
            });
        }

        protected override SD.LLBLGen.Pro.ORMSupportClasses.IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BankFeedTransactionFields.Uid == id;
        }
    }

    /// <summary>
    /// Receives the flat rows of the statement query. RecordID is fetched but never copied to
    /// Statement.
    /// </summary>
    internal class StatemenDto
    {
        public int RecordID { get; set; }

        public Guid UID { get; set; }

        public byte[] ChangeCtr { get; set; }

        public DateTime StatementDate { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public int AccountId { get; set; }

        public decimal Amount { get; set; }

        public bool IsCredit { get; set; }

        public Guid? SourceTransactionUid { get; set; }

        public BusinessEventOfType? SourceTransactionType { get; set; }

        public FeedTransactionStatus Status { get; set; }

        public string Reference { get; set; }

        public string TextField { get; set; }
    }
}
