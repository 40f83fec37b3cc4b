/*
 * Reads the refund event's UID for the base helper, giving null when the aggregate itself is null.
 */
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public partial class DebitRefundRepositoryCommandHelper
    {
        protected override Guid? GetUidFromAggregate(IReceiveRefundEvent huxleyAggregate) => huxleyAggregate?.UID;
    }
}
