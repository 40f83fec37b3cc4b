/*
 * Reads debit refunds through LLBLGen QuerySpec. These are business events of the class's
 * BusinessEventType, returned with their supplier card, payment method and the bill each of their
 * lines points to. A single type predicate is shared by the primary-key lookup and the list query,
 * so both see the same kind of event. Caller filters are ANDed on top and cannot widen the set.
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
    internal partial class DebitRefundRepositoryQueryHelperEx
    {
        /// <summary>
        /// Built once and reused by both queries, so a Uid that belongs to a business event of a
        /// different type is never found as a refund.
        /// </summary>
        private static readonly IPredicate ReceiveRefund = BusinessEventFields.Type == (int)BusinessEventType;

        protected override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            // Guid.Parse throws for a key that is not a well-formed GUID. The match needs both the
            // Uid and the refund type.
            return Common.Extensions.PrimaryKeyQuery<BusinessEventEntity>(BusinessEventFields.Uid == Guid.Parse(surrogateKey) & ReceiveRefund);
        }

        /// <summary>
        /// The debit refunds (receive refunds) the filter selects, with their supplier, payment method and the bill in debit
        /// their line takes the refund from.
        /// </summary>
        private static DynamicQuery<DebitRefundDto> CreditRefundsQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Every join is a left join, so a refund with no supplier, method, lines or bill is
            // still returned, with nulls in those columns. Because BusinessEventLine is joined, a
            // refund with several lines returns one row per line, and the refund's own columns
            // repeat on each. The bill is a second BusinessEvent row under AliasBill; BillUID and
            // BillNumber are that row's Uid and Description, not the refund's.
            var query = factory.Create()
                .From(factory.BusinessEvent
                    .LeftJoin(factory.Card.As(AliasSupplier)).On(BusinessEventFields.CardId == CardFields.RecordId.SetObjectAlias(AliasSupplier))
                    .LeftJoin(factory.PaymentMethod).On(BusinessEventFields.PaymentMethodId == PaymentMethodFields.RecordId)
                    .LeftJoin(factory.BusinessEventLine).On(BusinessEventLineFields.ParentId == BusinessEventFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(AliasBill)).On(BusinessEventLineFields.PurchaseEventId == BusinessEventFields.RecordId.SetObjectAlias(AliasBill)))
                .Select(() => new DebitRefundDto
                {
                    RecordID = BusinessEventFields.RecordId.ToValue<int>(),
                    UID = BusinessEventFields.Uid.ToValue<Guid>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.ToValue<byte[]>(),
                    Description = BusinessEventFields.Description.ToValue<string>(),
                    SupplierLink = new CardLinkDto
                    {
                        UID = CardFields.Uid.SetObjectAlias(AliasSupplier).ToValue<Guid?>(),
                        Name = CardFields.Name.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Name2 = CardFields.Name2.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        Company = CardFields.CompanyName.SetObjectAlias(AliasSupplier).ToValue<string>(),
                        IsIndividual = CardFields.IsIndividual.SetObjectAlias(AliasSupplier).ToValue<bool?>(),
                        DisplayID = CardFields.CardIdentifier.SetObjectAlias(AliasSupplier).ToValue<string>()
                    },
                    Date = BusinessEventFields.DateOccurred.ToValue<DateTime>(),
                    Amount = BusinessEventFields.CachedAmount.ToValue<decimal>(),
                    ForeignCurrencyId = BusinessEventFields.ForeignCurrencyId.ToValue<int?>(),
                    Memo = BusinessEventFields.Memo.ToValue<string>(),
                    PaymentMethod = PaymentMethodFields.Description.ToValue<string>(),
                    AccountID = BusinessEventFields.AccountId.ToValue<int>(),
                    BillUID = BusinessEventFields.Uid.SetObjectAlias(AliasBill).ToValue<Guid?>(),
                    BillNumber = BusinessEventFields.Description.SetObjectAlias(AliasBill).ToValue<string>()
                })
                .Where(ReceiveRefund)
                .OrderBy(BusinessEventFields.RecordId.Ascending());
            // The caller's filter is ANDed after the refund-type predicate, so it can only narrow
            // the result. Ordering by RecordId gives the rows a repeatable order.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
