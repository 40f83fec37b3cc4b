/*
 * Reads journal transaction history in two steps. The root query projects transactions together
 * with their source business event, their operation type and a group UID taken from a self-joined
 * copy of the table, and it is paged as the OData query asks. The record ids of that page are then
 * fed to EntityLinesQuery, whose rows point back through TransactionRecordId. The adapter belongs
 * to the caller and is not disposed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class JournalTransactionHistoryRepositoryQueryHelperEx
    {
        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws a FormatException when the key is not a GUID.
            return Common.Extensions.PrimaryKeyQuery<JournalTransactionEntity>(JournalTransactionFields.Uid == Guid.Parse(surrogateKey));
        }

        /// <summary>
        /// The journal transactions (with their group's UID and source transaction), filtered and paged as the OData
        /// query asks.
        /// </summary>
        private List<JournalTransactionHistoryDto> GetRootEntities(IPredicate filterPredicate, ApiAdapter adapter)
        {
            // The operation-type field is obtained first so the projection can read it like any
            // other column.
            var operationType = GetOperationTypeEntityField();
            // Two aliases tell apart columns of the same name. The BusinessEvent Uid is aliased as
            // the source transaction column, read as nullable. The second JournalTransaction Uid
            // comes from the self-join alias and becomes GroupUID, not the row's own UID.
            var query = CreateRootQuery(filterPredicate, () => new JournalTransactionHistoryDto
            {
                RecordId = JournalTransactionFields.RecordId.ToValue<int>(),
                UID = JournalTransactionFields.Uid.ToValue<Guid>(),
                ChangeCounter = JournalTransactionFields.ChangeCtr.ToValue<byte[]>(),
                DisplayId = JournalTransactionFields.EventIdentifier.ToValue<string>(),
                JournalType = JournalTransactionFields.JournalType.ToValue<SourceJournalType>(),
                DateOccurred = JournalTransactionFields.DateOccurred.ToValue<DateTime>(),
                DatePosted = JournalTransactionFields.DatePosted.ToValue<DateTime>(),
                LastModified = JournalTransactionFields.LastModified.ToValue<DateTime>(),
                Description = JournalTransactionFields.Description.ToValue<string>(),
                SourceTransactionId = BusinessEventFields.Uid.SetFieldAlias(SourceTransactionUidColumnAlias).ToValue<Guid?>(),
                SourceTransactionType = BusinessEventFields.Type.ToValue<BusinessEventOfType?>(),
                OperationType = operationType.ToValue<SecurityAuditJournalTransactionOperationType>(),
                GroupUID = JournalTransactionFields.Uid.SetObjectAlias(SelfJoinTableAlias).ToValue<Guid>()
            });
            // Paging is added only after the projection is built. ToList materialises the page
            // while the caller's adapter is still open.
            return adapter.FetchQuery(AddPagingToRootQuery(query)).ToList();
        }

        /// <summary>
        /// The lines of the given journal transactions.
        /// </summary>
        private static DynamicQuery<JournalTransactionHistoryLineDto> EntityLinesQuery(IEnumerable<int> transactionRecordIds)
        {
            // The lines have no OrderBy, so they come back in whatever order the database returns
            // them.
            return new QueryFactory().Create()
                .Select(() => new JournalTransactionHistoryLineDto
                {
                    RecordId = JournalLineFields.RecordId.ToValue<int>(),
                    TransactionRecordId = JournalLineFields.JournalTransactionRecordId.ToValue<int>(),
                    AccountId = JournalLineFields.AccountRecordId.ToValue<int?>(),
                    JobId = JournalLineFields.JobId.ToValue<int?>(),
                    Description = JournalLineFields.Description.ToValue<string>(),
                    Amount = JournalLineFields.Amount.ToValue<decimal>(),
                    IsCredit = JournalLineFields.IsCredit.ToValue<bool>(),
                    ReconciledDate = JournalLineFields.ReconciledDate.ToValue<DateTime?>(),
                    UnitCount = JournalLineFields.UnitCount.ToValue<decimal?>()
                })
                .Where(JournalLineFields.JournalTransactionRecordId.In(transactionRecordIds.Cast<object>().ToArray()));
        }
    }
}
