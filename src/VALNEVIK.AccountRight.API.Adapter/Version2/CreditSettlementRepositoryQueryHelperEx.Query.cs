/*
 * Builds the queries that read credit settlement events and their lines from the business event
 * tables. Every query is narrowed by CreditSettlementEvent, the event type this helper serves, so
 * other event types sharing the table never appear. The header query joins BusinessEvent to itself
 * under an alias to reach the sale in credit, and joins Card under another alias for the customer.
 * The lines query joins each line to its parent event, and under separate aliases to the invoice
 * and the order it settles. The caller's filter is ANDed on last in each query.
 */
using System;
using System.Linq.Expressions;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Common.DTOs;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class CreditSettlementRepositoryQueryHelperEx
    {
        /// <summary>
        /// Built once from BusinessEventType and reused by the key lookup and by both queries.
        /// </summary>
        private static readonly IPredicate CreditSettlementEvent = BusinessEventFields.Type == (int)BusinessEventType;

        /// <summary>
        /// The OData path of the property, named with the resource type as well.
        /// </summary>
        private static string GetFullODataPropertyPathName<TEntity, TProp>(Expression<Func<CreditSettlement, TProp>> memberExpression)
        {
            return GetFullODataPropertyPathName(memberExpression);
        }

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // The key must name a credit settlement. A UID belonging to another event type yields
            // no row, and a key that is not a Guid throws in Guid.Parse.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & CreditSettlementEvent);
        }

        /// <summary>
        /// The credit settlements the filter selects, with their customer and the sale in credit whose credit they apply.
        /// </summary>
        private static DynamicQuery<CreditSettlementDto> CreditSettlementsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Both joins are left joins, so a settlement still appears when its sale event or card
            // is missing. The aliased fields then project null, which is why SaleEventUID and the
            // contact fields are nullable. Fields without an alias refer to the settlement itself.
            // Ordering by RecordId keeps the results in a stable order.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.BusinessEvent.As(AliasSaleEvent)).On(BusinessEventFields.SaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasSaleEvent))
                    .LeftJoin(factory.Card.As(AliasCustomer)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasCustomer)))
                .Select(() => new CreditSettlementDto
                {
                    RecordId = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    DateOccurred = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    CachedAmount = BusinessEventFields.CachedAmount.ToValue<decimal?>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    SaleEventUID = BusinessEventFields.Uid.SetObjectAlias(AliasSaleEvent).ToValue<Guid?>(),
                    SaleEventDescription = BusinessEventFields.Description.SetObjectAlias(AliasSaleEvent).ToValue<string>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    ContactLinkDto = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasCustomer).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasCustomer).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasCustomer).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasCustomer).ToValue<string>()
                    }
                })
                .Where(CreditSettlementEvent)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The filter is ANDed with the type condition in the WHERE clause, even though it is
            // added after OrderBy.
            query.AndWhere(filterPredicate);
            return query;
        }

        /// <summary>
        /// The lines of those settlements, each with the invoice or order it applies the credit to.
        /// </summary>
        private static DynamicQuery<CreditSettlementLineDto> CreditSettlementLinesQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Lines are inner-joined to their parent event so that CreditSettlementEvent, which
            // tests the parent's type, can filter them. RecordId is the parent's id, letting lines
            // be grouped under their settlement, while LineRecordId is the line's own id. The
            // invoice and order joins are left joins, so a line lacking either link still appears
            // with nulls on that side.
            var query = factory.Create()
                .From(factory.BusinessEventLine
                    .InnerJoin(factory.BusinessEvent).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(AliasSaleEventLine)).On(BusinessEventLineFields.SaleEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasSaleEventLine))
                    .LeftJoin(factory.SaleOrder.As(AliasSaleOrderLine)).On(BusinessEventLineFields.SaleOrderId == SaleOrderFields.RecordId.SetObjectAlias(AliasSaleOrderLine)))
                .Select(() => new CreditSettlementLineDto
                {
                    RecordId = BusinessEventLineFields.ParentId.ToValue<int>(),
                    LineRecordId = BusinessEventLineFields.RecordId.ToValue<int>(),
                    Type = BusinessEventLineFields.Type.ToValue<int>(),
                    Amount = BusinessEventLineFields.Amount.ToValue<decimal>(),
                    InvoiceUID = BusinessEventFields.Uid.SetObjectAlias(AliasSaleEventLine).ToValue<Guid?>(),
                    InvoiceDescription = BusinessEventFields.Description.SetObjectAlias(AliasSaleEventLine).ToValue<string>(),
                    OrderId = BusinessEventLineFields.SaleOrderId.ToValue<int?>(),
                    OrderUID = SaleOrderFields.Uid.SetObjectAlias(AliasSaleOrderLine).ToValue<Guid?>(),
                    OrderDescription = SaleOrderFields.Description.SetObjectAlias(AliasSaleOrderLine).ToValue<string>(),
                    LineNumber = BusinessEventLineFields.LineNumber.ToValue<int>()
                })
                .Where(CreditSettlementEvent);
            // The caller's filter applies alongside the parent-type condition.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
