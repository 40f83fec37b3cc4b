// Stand-in for Huxley's payment event business objects (cash receipts and payments, customer payments and refunds);
// the stand-in keeps no payments, so none is ever made.
namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public sealed class CashReceiptEvent : BusinessObjectBase
    {
        private CashReceiptEvent()
        {
        }
    }

    public sealed class CashPaymentEvent : BusinessObjectBase
    {
        private CashPaymentEvent()
        {
        }
    }

    public sealed class ReceivePaymentEvent : BusinessObjectBase
    {
        private ReceivePaymentEvent()
        {
        }
    }

    public sealed class PayRefundEvent : BusinessObjectBase
    {
        private PayRefundEvent()
        {
        }
    }
}
