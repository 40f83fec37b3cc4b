// Stand-in for Huxley's services of supplier payments: pay bills, settle purchase returns (debit settlements) and receive
// refunds (debit refunds).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.API.Services.Accounting
{
    public interface IPayBillEventService : IBusinessObjectService<IPayBillEvent>
    {
        IPayBillToPurchaseEventLine GetNewEventLine();

        IPayBillToPurchaseOrderLine GetNewOrderLine();

        /// <summary>The number the next payment from the account gets (its next cheque number).</summary>
        string GetNextEventId(int accountId);
    }

    public interface IIntSettlePurchaseReturnEventService : IBusinessObjectService<ISettlePurchaseReturnEvent>
    {
    }

    public interface ISAPISettlePurchaseReturnEventService : IIntSettlePurchaseReturnEventService
    {
        /// <summary>A new settlement of the debit of the bill in debit, dated today, for its supplier.</summary>
        ISettlePurchaseReturnEvent GetNewItem(IPurchaseEvent debitBill);

        ISettlePurchaseReturnToPurchaseEventLine GetNewPurchaseEventLine();

        ISettlePurchaseReturnToPurchaseOrderLine GetNewPurchaseOrderLine();

        /// <summary>The number the next settlement gets.</summary>
        string GetNextEventId();
    }

    public interface IReceiveRefundEventService : IBusinessObjectService<IReceiveRefundEvent>
    {
        PaymentDetailsVO GetNewPaymentDetails();

        IReceiveRefundEventLine GetNewEventLine();
    }
}
