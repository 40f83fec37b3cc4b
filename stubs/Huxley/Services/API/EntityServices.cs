// Stand-in for Huxley's server API (SAPI) faces of the event services: several events read by record id at once, and a
// cash receipt's or payment's reversal.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;

namespace VALNEVIK.Huxley.Services.API.EntityServices
{
    public interface ISAPISaleEventService : ISaleEventService
    {
        /// <summary>The sales with the record ids (those that exist).</summary>
        IEnumerable<ISaleEvent> GetMultipleItemsById(IEnumerable<int> ids);
    }

    public interface ISAPIReceivePaymentEventService : IReceivePaymentEventService
    {
        IEnumerable<IReceivePaymentEvent> GetMultipleItemsById(IEnumerable<int> ids);
    }

    public interface ISAPIPayRefundEventService : IPayRefundEventService
    {
    }

    public interface ISAPICashReceiptEventService : ICashReceiptService
    {
        IEnumerable<ICashReceiptEvent> GetMultipleItemsById(IEnumerable<int> ids);

        /// <summary>A new cash receipt that reverses the receipt: the same lines with their amounts and tax negated.</summary>
        ICashReceiptEvent GetReversal(ICashReceiptEvent cashReceipt);
    }

    public interface ISAPICashPaymentEventService : ICashPaymentService
    {
        IEnumerable<ICashPaymentEvent> GetMultipleItemsById(IEnumerable<int> ids);

        /// <summary>A new cash payment that reverses the payment: the same lines with their amounts and tax negated.</summary>
        ICashPaymentEvent GetReversal(ICashPaymentEvent cashPayment);
    }
}
