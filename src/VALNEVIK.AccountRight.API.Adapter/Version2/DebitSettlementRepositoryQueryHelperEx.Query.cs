/*
 * Builds the read queries for debit settlements, which are business events matched by the
 * SettlePurchaseReturn type predicate. GetPrimaryKeyQuery fetches one settlement by UID,
 * DebitSettlementsQuery returns a filtered list, and DebitSettlementLinesQuery returns the lines
 * of that list. All three share that one predicate, so a record of another event type is never
 * returned, even when its UID or filter matches. The list and line queries both treat the
 * settlement as the unaliased BusinessEvent and give the joined bill its own alias. Settlement
 * rows and line rows can therefore be paired through the settlement's RecordId.
 */
using System;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class DebitSettlementRepositoryQueryHelperEx
    {
        /// <summary>
        /// Alias under which the line query joins PurchaseOrder. Every PurchaseOrderFields
        /// reference there carries the same alias through SetObjectAlias so that it refers to that
        /// joined row.
        /// </summary>
        private const string AliasOrder = "alias_order";

        /// <summary>
        /// Restricts BusinessEvent rows to the settlement event type. Because it is unaliased, it
        /// applies to the settlement itself and never to the bill event joined under
        /// AliasBillEvent.
        /// </summary>
        private static readonly IPredicate SettlePurchaseReturn = BusinessEventFields.Type == (int)BusinessEventType;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws FormatException for a key that is not a GUID. The type predicate
            // is ANDed in, so a UID belonging to some other business event finds no row.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & SettlePurchaseReturn);
        }

        /// <summary>
        /// The debit settlements the filter selects, with their supplier and the bill in debit whose debit each applies.
        /// </summary>
        private static DynamicQuery<DebitSettlementDto> DebitSettlementsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // The settlement is the unaliased BusinessEvent, and BusinessEvent is joined to itself
            // under AliasBillEvent for the bill named by PurchaseEventId. Both joins are left
            // joins, so a settlement with no card or no bill is still returned with its supplier
            // and bill fields null, which is why those fields are read as Guid?, bool? and string.
            // Rows come in ascending RecordId.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier))
                    .LeftJoin(factory.BusinessEvent.As(AliasBillEvent)).On(BusinessEventFields.PurchaseEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasBillEvent)))
                .Select(() => new DebitSettlementDto
                {
                    RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    PurchaseEventUID = BusinessEventFields.Uid.SetObjectAlias(AliasBillEvent).ToValue<Guid?>(),
                    PurchaseEventDescription = BusinessEventFields.Description.SetObjectAlias(AliasBillEvent).ToValue<string>(),
                    ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    SupplierLink = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasSupplier).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSupplier).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSupplier).ToValue<string>()
                    }
                })
                .Where(SettlePurchaseReturn)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The caller's filter is ANDed with the type condition, so it can only narrow the
            // settlements and can never bring in other event types.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The lines of those settlements, each with the bill or purchase order it applies the debit to.
        /// </summary>
        private static DynamicQuery<DebitSettlementLineDto> DebitSettlementLinesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Lines are inner joined to their parent BusinessEvent, so SettlePurchaseReturn,
            // applied to the unaliased event, drops lines of other event types. A line can point
            // at a bill event, a purchase order, both or neither. Both of those are left joins, so
            // an unmatched side only leaves its UID and description null. RecordId carries the
            // parent's id so lines can be paired with DebitSettlementsQuery rows. Ordering by
            // parent and then LineNumber keeps each settlement's lines together in their own
            // sequence.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(AliasBillEvent)).On(BusinessEventLineFields.PurchaseEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasBillEvent))
                    .LeftJoin(factory.PurchaseOrder.As(AliasOrder)).On(BusinessEventLineFields.PurchaseOrderId == PurchaseOrderFields.RecordId.SetObjectAlias(AliasOrder)))
                .Select(() => new DebitSettlementLineDto
                {
                    RecordId = BusinessEventLineFields.ParentId.ToValue<int>(),
                    LineRecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    Type = BusinessEventLineFields.Type.ToValue<int>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    BillUID = BusinessEventFields.Uid.SetObjectAlias(AliasBillEvent).ToValue<Guid?>(),
                    BillDescription = BusinessEventFields.Description.SetObjectAlias(AliasBillEvent).ToValue<string>(),
                    OrderUID = PurchaseOrderFields.Uid.SetObjectAlias(AliasOrder).ToValue<Guid?>(),
                    OrderDescription = PurchaseOrderFields.Description.SetObjectAlias(AliasOrder).ToValue<string>(),
                    LineNumber = BusinessEventLineFields.LineNumber.ToValue<int>()
                })
                .Where(SettlePurchaseReturn)
                .OrderBy(BusinessEventLineFields.ParentId.Ascending(), BusinessEventLineFields.LineNumber.Ascending());
            // The parent settlement is the unaliased BusinessEvent here, as it is in
            // DebitSettlementsQuery, so a filter on BusinessEventFields selects the lines of the
            // same settlements the list query returns.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
