/*
 * Read-only repository that serves journal transactions. The public constructor builds its own
 * JournalTransactionRepositoryQueryHelper. The internal constructor takes any query helper, so
 * another one can be injected. The helper fetches only transactions linked to a business event,
 * prefetches their lines and each line's account, and maps each entity to the contract. Id is the
 * record id as text, and single-item lookups compare that same field.
 */
using System;
using System.Globalization;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;
using JournalTransaction = VALNEVIK.AccountRight.API.Version1.Contracts.JournalTransaction;

namespace VALNEVIK.AccountRight.API.Adapter.Version1
{
    public class JournalTransactionRepository : ReadableAccountRightRepository<IJournalTransaction, JournalTransactionEntity, JournalTransaction>
    {
        public JournalTransactionRepository(IApiRequestLogWriter requestLogWriter) : this(new JournalTransactionRepositoryQueryHelper(requestLogWriter), requestLogWriter) {}

        /// <summary>
        /// Both construction paths end here, so the base repository always gets a helper and a log
        /// writer.
        /// </summary>
        internal JournalTransactionRepository(IRepositoryQueryHelper<JournalTransactionEntity, JournalTransaction> queryHelper, IApiRequestLogWriter requestLogWriter) : base(queryHelper, requestLogWriter) { }
    }

    internal class JournalTransactionRepositoryQueryHelper : QueryHelperBase<JournalTransactionEntity, JournalTransaction>
    {
        public JournalTransactionRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter) : base(requestLogWriter) { }

        public override Func<JournalTransactionEntity, ApiCompanyFile, JournalTransaction> MapHuxleyLLBLEntityToApiEntity =>
            (_huxleyEntity, _companyFile) => new JournalTransaction
            {
                Id = _huxleyEntity.RecordId.ToString(CultureInfo.InvariantCulture),
                RowVersion = _huxleyEntity.ChangeCtr.ToLong(),
                JournalType = _huxleyEntity.JournalType,
                DateOccurred = _huxleyEntity.DateOccurred,
                DatePosted = _huxleyEntity.DatePosted,
                Description = _huxleyEntity.Description,
                Lines = _huxleyEntity.JournalLines.Select(__ => __.ToJournalTransactionLine()).ToList()
            };

        /// <summary>
        /// Matches the string id against RecordId, the field the mapping turns into Id.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id) => JournalTransactionFields.RecordId == id;

        public override EntityQuery<JournalTransactionEntity> GetApiEntityQuery() =>
            new QueryFactory().JournalTransaction
                .Include(JournalTransactionFields.RecordId, JournalTransactionFields.ChangeCtr, JournalTransactionFields.JournalType, JournalTransactionFields.DateOccurred, JournalTransactionFields.DatePosted, JournalTransactionFields.BusinessEventId, JournalTransactionFields.Description)
                .Where(JournalTransactionFields.BusinessEventId != null)
                .WithPath(JournalTransactionEntity.PrefetchPathJournalLines.WithInclusions(
                        JournalLineFields.Amount, JournalLineFields.AccountRecordId, JournalLineFields.IsCredit, JournalLineFields.Description, JournalLineFields.JobId, JournalLineFields.Cleared)
                    .WithSubPath(JournalLineEntity.PrefetchPathAccount.WithInclusions(AccountFields.AccountName, AccountFields.AcctType, AccountFields.AccountNumber, AccountFields.SubAcctType, AccountFields.TaxCodeRecordId)));
    }
}
