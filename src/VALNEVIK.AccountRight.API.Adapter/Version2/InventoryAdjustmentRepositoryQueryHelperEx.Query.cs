/*
 * Builds the LLBLGen queries for inventory adjustments and their lines. Every query restricts
 * BusinessEvent to the adjustment type through the shared predicate. The header and line queries
 * then add the caller's filter with AND, and pass through AppendODataRelatedJoins and
 * AppendODataRelatedWhereFilter so that OData-related joins and conditions are added. The
 * primary-key query parses the surrogate key as a GUID.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    /// <summary>
    /// The queries of the inventory adjustments (BusinessEvent rows of type InventoryAdjustmentEventType) and their lines.
    /// </summary>
    internal partial class InventoryAdjustmentRepositoryQueryHelperEx
    {
        /// <summary>
        /// An expression-bodied property, so each read builds a new predicate and no predicate
        /// object is shared between queries.
        /// </summary>
        private static IPredicate IsInventoryAdjustment => BusinessEventFields.Type == InventoryAdjustmentEventType;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws on null or non-GUID text. The type test means the UID of another
            // kind of event finds nothing.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & IsInventoryAdjustment);
        }

        private DynamicQuery<InventoryAdjustmentDto> InventoryAdjustmentQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent.Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new InventoryAdjustmentDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    CategoryID = BusinessEventFields.CategoryId.ToValue<int?>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    DateOccured = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    DateOccurredIs13Period = BusinessEventFields.DateOccurredIs13Period.ToValue<bool>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>()
                })
                .Where(IsInventoryAdjustment);
            // Joined with AND after the type filter, so the caller's predicate can narrow the
            // results but never reach other event types.
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }

        private DynamicQuery<InventoryAdjustmentLineDto> InventoryAdjustmentLineQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The inner join to the parent limits lines to existing adjustments. The left joins
            // keep lines that have no item, job or location, and those links come back with null
            // UIDs. RecordID is the parent event's id, while RowID is the line's own.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventFields.RecordId == BusinessEventLineFields.ParentId)
                    .LeftJoin(factory.Item).On(ItemFields.RecordId == BusinessEventLineFields.ItemId)
                    .LeftJoin(factory.Job).On(JobFields.RecordId == BusinessEventLineFields.JobId)
                    .LeftJoin(factory.Location).On(LocationFields.RecordId == BusinessEventLineFields.LocationId)
                    .Call(x => AppendODataRelatedJoins(factory, x)))
                .Select(() => new InventoryAdjustmentLineDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    RowID = BusinessEventLineFields.RecordId.ToValue<int>(),
                    ChangeCtr = BusinessEventLineFields.ChangeCtr.ToValue<byte[]>(),
                    UnitCount = BusinessEventLineFields.UnitCount.ToValue<decimal>(),
                    UnitAmount = BusinessEventLineFields.UnitAmount.ToValue<decimal>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    AccountId = BusinessEventLineFields.AccountId.ToValue<int?>(),
                    Memo = BusinessEventLineFields.Description.ToValue<string>(),
                    ItemLink = new ItemLinkDto
                    {
                        UID = ItemFields.Uid.ToValue<Guid?>(),
                        Number = ItemFields.ItemNumber.ToValue<string>(),
                        Name = ItemFields.ItemName.ToValue<string>()
                    },
                    JobLink = new JobLinkDto
                    {
                        UID = JobFields.Uid.ToValue<Guid?>(),
                        Number = JobFields.Identifier.ToValue<string>(),
                        Name = JobFields.Name.ToValue<string>()
                    },
                    LocationLink = new LocationLinkDto
                    {
                        UID = LocationFields.Uid.ToValue<Guid?>(),
                        Identifier = LocationFields.Identifier.ToValue<string>(),
                        Name = LocationFields.Name.ToValue<string>()
                    }
                })
                .Where(IsInventoryAdjustment)
                .OrderBy(BusinessEventLineFields.LineNumber.Ascending());
            // Ordering is by LineNumber only, so when the filter matches several adjustments their
            // lines can interleave.
            query.AndWhere(filterPredicate);
            return AppendODataRelatedWhereFilter(query);
        }
    }
}
