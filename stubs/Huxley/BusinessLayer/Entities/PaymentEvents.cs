// Stand-in for Huxley's payment event business objects (cash receipts and payments, customer payments and refunds),
// each loaded from its BusinessEvent row as an LLBLGen entity. The rows of payments and what links them:
//   BusinessEvent      Type: BusinessEventOfType (ReceivePayment 3, Spend 4 = cash payment, Receipt 5 = cash receipt,
//                        Invoice 6 = sale, CustomerRefund 8 = pay refund); Description: the number (EventId);
//                      AccountId: the account the money goes into or out of; CachedAmount, CachedTaxAmount: the amount
//                        without tax and its tax; TransactionSource: TransactionSourceOption (null: none given);
//                      TransactionUid: the payment provider's transaction (receive payments and pay refunds; a receive
//                        payment that has one is an online payment);
//                      PaymentEventId: on a cash receipt or payment, the receive payment or pay refund it was recorded
//                        with (an online payment's surcharge and merchant fees, and their reversals on a refund);
//                      OriginalSaleEventId: on a credit sale, the sale it credits.
//   BusinessEventLine  SaleEventId: on a line of a receive payment or pay refund, the sale it pays or refunds;
//                      DepositedEventId: on a line of a bank deposit, the event whose money it deposits.
using System;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    /// <summary>What the payment events read from their BusinessEvent row.</summary>
    public abstract class PaymentEventBase : BusinessObjectBase
    {
        protected PaymentEventBase(BusinessEventEntity row, BusinessEventOfType type)
        {
            if (row == null)
                throw new ArgumentNullException(nameof(row));
            if (row.Type != (int)type)
                throw new ArgumentException($"The business event {row.RecordId} is not a {type} event.", nameof(row));

            Id = row.RecordId;
            UID = row.Uid;
            ChangeCtr = row.ChangeCtr;
            EventId = row.Description;
            AccountId = row.AccountId;
            CachedAmount = row.CachedAmount.GetValueOrDefault();
            CachedTaxAmount = row.CachedTaxAmount.GetValueOrDefault();
            Source = (TransactionSourceOption?)row.TransactionSource;
        }

        public int RecordID => Id;

        public string EventId { get; }

        public int? AccountId { get; }

        public decimal CachedAmount { get; }

        public decimal CachedTaxAmount { get; }

        protected TransactionSourceOption? Source { get; }
    }

    public sealed class CashReceiptEvent : PaymentEventBase
    {
        public CashReceiptEvent(BusinessEventEntity row) : base(row, BusinessEventOfType.Receipt)
        {
        }
    }

    public sealed class CashPaymentEvent : PaymentEventBase
    {
        public CashPaymentEvent(BusinessEventEntity row) : base(row, BusinessEventOfType.Spend)
        {
        }
    }

    public sealed class ReceivePaymentEvent : PaymentEventBase
    {
        public ReceivePaymentEvent(BusinessEventEntity row) : base(row, BusinessEventOfType.ReceivePayment)
        {
            TransactionUID = row.TransactionUid;
        }

        public Guid? TransactionUID { get; }

        public TransactionSourceOption? PaymentSource => Source;
    }

    public sealed class PayRefundEvent : PaymentEventBase
    {
        public PayRefundEvent(BusinessEventEntity row) : base(row, BusinessEventOfType.CustomerRefund)
        {
            TransactionUID = row.TransactionUid;
        }

        public Guid? TransactionUID { get; }

        public TransactionSourceOption? RefundSource => Source;
    }
}
