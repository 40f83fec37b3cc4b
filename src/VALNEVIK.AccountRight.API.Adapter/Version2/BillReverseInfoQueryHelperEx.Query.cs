/*
 * Lists bills together with the UID of the bill that reverses each and the original's change
 * counter. The business event table is joined to itself under two aliases. The left join keeps
 * bills that were never reversed, whose ReversingBillUid is then null. Only the original side is
 * restricted to bills, and the caller's predicate is added with AndWhere.
 */
using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal partial class BillReverseInfoQueryHelperEx
    {
        /// <summary>
        /// The bills (be1) that pass the predicate with the bill that reverses each (be2: the bill whose
        /// ReversedBusinessEventId names it), if any.
        /// </summary>
        private static DynamicQuery<BillReverseInfoDto> BillReverseInfoQuery(IPredicate filterPredicate)
        {
            var factory = new QueryFactory();
            var query = factory.Create()
                .From(factory.BusinessEvent.As(OriginalBillAlias)
                    .LeftJoin(factory.BusinessEvent.As(ReversingBillAlias))
                    .On(BusinessEventFields.ReversedBusinessEventId.Source(ReversingBillAlias) == BusinessEventFields.RecordId.Source(OriginalBillAlias)))
                .Select(() => new BillReverseInfoDto
                {
                    BillUid = BusinessEventFields.Uid.Source(OriginalBillAlias).ToValue<Guid>(),
                    ReversingBillUid = BusinessEventFields.Uid.Source(ReversingBillAlias).ToValue<Guid?>(),
                    ChangeCtr = BusinessEventFields.ChangeCtr.Source(OriginalBillAlias).ToValue<byte[]>()
                })
                .Where(BusinessEventFields.Type.Source(OriginalBillAlias) == (int)BusinessEventOfType.Bill);
            // Because of the left join, a bill named by several reversing events appears once for
            // each of them.
            query.AndWhere(filterPredicate);
            return query;
        }
    }
}
