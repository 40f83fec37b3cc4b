/*
 * Reads money-transfer transactions for the API. A static map links each OData property path to a
 * database field. Where that field sits on a separately aliased Account table, the map entry also
 * carries the join. GetEntities fetches the account links and the transfer rows on one adapter. It
 * then turns each row into a TransferMoneyTxn, taking both accounts from the prefetched link map
 * and building the category link from the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version2.Dto;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class TransferMoneyTxnRepositoryQueryHelper : QueryHelperEx<TransferMoneyTxn>
    {
        private const int TransferMoneyEventType = 20;

        /// <summary>
        /// Each alias names one joined copy of a table. The two account aliases let Account be
        /// joined twice in one query, once per side of the transfer, without their columns
        /// colliding.
        /// </summary>
        private const string AliasCategory = "alias_category";
        private const string AliasFromAccount = "alias_fromaccount";
        private const string AliasToAccount = "alias_toaccount";

        public TransferMoneyTxnRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        /// <summary>
        /// Runs once, before the type is first used, and fills PropertyMapCache so filter paths on
        /// TransferMoneyTxn turn into fields.
        /// </summary>
        static TransferMoneyTxnRepositoryQueryHelper()
        {
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.UID)] = new PropertyMapEntry(BusinessEventFields.Uid);
            PropertyMapCache[GetFullODataPropertyPathName<DateTime>(i => i.Date)] = new PropertyMapEntry(BusinessEventFields.DateOccurred);
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.Category.UID)] = new PropertyMapEntry(CategoryFields.Uid.SetObjectAlias(AliasCategory));
            // The from side joins Account on the event header's AccountId and the to side on the
            // event line's AccountId, each under its own alias. The join callback is stored
            // together with the aliased field it makes reachable.
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.FromAccount.UID)] = new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasFromAccount), (factory, query) => query.InnerJoin(factory.Account.As(AliasFromAccount)).On(BusinessEventFields.AccountId == AccountFields.RecordId.SetObjectAlias(AliasFromAccount)));
            PropertyMapCache[GetFullODataPropertyPathName<Guid>(i => i.ToAccount.UID)] = new PropertyMapEntry(AccountFields.Uid.SetObjectAlias(AliasToAccount), (factory, query) => query.InnerJoin(factory.Account.As(AliasToAccount)).On(BusinessEventLineFields.AccountId == AccountFields.RecordId.SetObjectAlias(AliasToAccount)));
            // TransferNumber lives in the event's Description column, so a filter on
            // TransferNumber compares against that text.
            PropertyMapCache[GetFullODataPropertyPathName<string>(i => i.TransferNumber)] = new PropertyMapEntry(BusinessEventFields.Description);
        }

        protected override IPredicate GetSingleEntityPredicate(Guid id)
        {
            return BusinessEventFields.Uid == id;
        }

        protected override IEnumerable<TransferMoneyTxn> GetEntities(ApiCompanyFile apiCompanyFile, IPredicate filterPredicate)
        {
            IDictionary<int, AccountLink> accountLinks;

            IList<TransferMoneyTxnDto> accountQueryResult;
            // Both fetches must finish inside the using block. ToList runs the transfer query
            // before the adapter is disposed, and the Select below only reshapes rows already held
            // in memory.
            using (var adapter = new ApiAdapter(apiCompanyFile))
            {
                accountLinks = AdapterLinkHelpers.GetAccountLinks(adapter);
                accountQueryResult = adapter.FetchQuery(TransferMoneyQuery(filterPredicate)).ToList();
            }

            return accountQueryResult
                .Select(
                    x =>
                    {
                        var txn = new TransferMoneyTxn();
                        txn.UID = x.UID;
                        txn.RowVersion = x.ChangeCtr.ToLong();

                        txn.TransferNumber = x.TransferNumber;
                        txn.Amount = x.Amount;
                        txn.Date = x.Date;
                        txn.Memo = x.Memo;
                        txn.Category = CreateCategoryLink(x.Category);
                        // Account links come from the prefetched map, not from the query, so every
                        // account id in a row must be a key of accountLinks.
                        txn.FromAccount = accountLinks[x.FromAccountId];
                        txn.ToAccount = accountLinks[x.ToAccountId];

                        return txn;
                    });
        }

        private static CategoryLink CreateCategoryLink(
            CategoryLinkQueryDto linkDto)
        {
            // A missing DTO, or one without a UID, means the transaction has no category, and
            // Category stays null.
            if (linkDto == null || !linkDto.Uid.HasValue) { return null; }

            return new CategoryLink
            {
                DisplayID = linkDto.DisplayID,
                UID = linkDto.Uid.Value,
                Name = linkDto.Name
            };
        }
    }

    /// <summary>
    /// Flat row shape that the transfer query is fetched into. Account ids stay as raw ints and are
    /// resolved to links after the fetch.
    /// </summary>
    internal class TransferMoneyTxnDto
    {
        public int RecordID { get; set; }

        public Guid UID { get; set; }
        public byte[] ChangeCtr { get; set; }
        public string TransferNumber { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Memo { get; set; }
        public CategoryLinkQueryDto Category { get; set; }
        public int FromAccountId { get; set; }
        public int ToAccountId { get; set; }
    }
}
