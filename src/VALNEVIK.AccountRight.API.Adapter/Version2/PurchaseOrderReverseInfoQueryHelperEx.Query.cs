/*
 * Builds the query that reports, for each purchase order, the bill converted from it and the bill
 * that reverses that bill, if any.
 */
using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class PurchaseOrderReverseInfoQueryHelperEx
    {
        /// <summary>
        /// The purchase orders (not quotes) that pass the predicate with the bill made from each (be1: the bill whose
        /// SourcePurchaseOrderId names it) and the bill that reverses that one (be2), if any.
        /// </summary>
        private static DynamicQuery<PurchaseOrderReverseInfoDto> PurchaseOrderReverseInfoQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            // Both joins are left joins, so an order with no bill, or a bill with no reversal,
            // still returns a row with null UIDs for the missing side. An order that several bills
            // name returns one row per bill.
            var query = factory.Create()
                .From(factory.PurchaseOrder
                    .LeftJoin(factory.BusinessEvent.As(OriginalBillAlias))
                    .On(BusinessEventFields.SourcePurchaseOrderId.Source(OriginalBillAlias) == PurchaseOrderFields.RecordId)
                    .LeftJoin(factory.BusinessEvent.As(ReversingBillAlias))
                    .On(BusinessEventFields.ReversedBusinessEventId.Source(ReversingBillAlias) == BusinessEventFields.RecordId.Source(OriginalBillAlias)))
                .Select(() => new PurchaseOrderReverseInfoDto
                {
                    PurchaseOrderUid = PurchaseOrderFields.Uid.ToValue<Guid>(),
                    PurchaseOrderStatus = PurchaseOrderFields.Status.ToValue<int>(),
                    ConvertedBusinessEventUid = BusinessEventFields.Uid.Source(OriginalBillAlias).ToValue<Guid?>(),
                    ConvertedBusinessEventType = BusinessEventFields.Type.Source(OriginalBillAlias).ToValue<int>(),
                    ReversingBusinessEventUid = BusinessEventFields.Uid.Source(ReversingBillAlias).ToValue<Guid?>(),
                    ChangeCtr = PurchaseOrderFields.ChangeCtr.ToValue<byte[]>()
                });
            query.AndWhere(filterPredicate);
            // This condition is added after the caller's predicate, so quotes are left out
            // whatever that predicate selects.
            query.AndWhere(PurchaseOrderFields.Status != (int)VALNEVIK.Huxley.API.Entities.PurchaseOrderStatus.Quote);
            return query;
        }
    }
}
