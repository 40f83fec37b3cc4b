// Stand-in for Huxley's customer payment objects: receive payments, settle sale returns (credit settlements), pay
// refunds, their lines, and the lines of a bank deposit (each takes an undeposited event's money to the bank).
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Events;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class ReceivePaymentEventObject : BusinessObjectBase, IReceivePaymentEvent
    {
        public bool IsNew => Id == 0;

        public Guid? TransactionUID { get; set; }

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? AccountId { get; set; }

        public TransactionSourceOption? PaymentSource { get; set; }

        public PaymentDetailsVO PaymentBankingDetails { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public Money Amount => new Money(Lines.Sum(l => l.Amount.Value));

        public IList<IReceivePaymentEventLineBase> Lines { get; } = new List<IReceivePaymentEventLineBase>();
    }

    /// <summary>
    /// A line applying an amount to a sale or bill (EventId: SaleEventId or PurchaseEventId) or to an order (OrderId:
    /// SaleOrderId or PurchaseOrderId).
    /// </summary>
    public class PaymentLineObject : BusinessObjectBase, IReceivePaymentToSaleEventLine, IReceivePaymentToSaleOrderLine,
        ISettleSaleReturnToSaleEventLine, ISettleSaleReturnToSaleOrderLine, IPayRefundForSaleEventLine,
        IPayBillToPurchaseEventLine, IPayBillToPurchaseOrderLine, ISettlePurchaseReturnToPurchaseEventLine,
        ISettlePurchaseReturnToPurchaseOrderLine, IReceiveRefundEventLine
    {
        public Money Amount { get; set; } = new Money();

        public decimal? AmountForeign { get; set; }

        public int? AccountId { get; set; }

        public string Description { get; set; }

        internal int? EventId { get; set; }

        internal int? OrderId { get; set; }

        public int? SaleEventId { get => EventId; set => EventId = value; }

        public int? SaleOrderId { get => OrderId; set => OrderId = value; }

        public int? PurchaseEventId { get => EventId; set => EventId = value; }

        public int? PurchaseOrderId { get => OrderId; set => OrderId = value; }
    }

    internal sealed class SettleSaleReturnEventObject : BusinessObjectBase, ISettleSaleReturnEvent
    {
        public bool IsNew => Id == 0;

        public int? SaleEventId { get; set; }

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? CategoryId { get; set; }

        public int? AccountId { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public IList<ISettleSaleReturnEventLineBase> Lines { get; } = new List<ISettleSaleReturnEventLineBase>();
    }

    internal sealed class PayRefundEventObject : BusinessObjectBase, IPayRefundEvent
    {
        public bool IsNew => Id == 0;

        public Guid? TransactionUID { get; set; }

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? AccountId { get; set; }

        public string Address { get; set; }

        public bool ChequeAlreadyPrinted { get; set; }

        public DocumentAction DocumentActionIntended { get; set; } = DocumentAction.Print;

        public TransactionSourceOption? RefundSource { get; set; }

        public Money Amount => new Money(Lines.Sum(l => l.Amount.Value));

        public IList<IPayRefundForSaleEventLine> Lines { get; } = new List<IPayRefundForSaleEventLine>();
    }

    /// <summary>A line of a bank deposit; DepositedEventId is the event whose undeposited money it takes to the bank.</summary>
    public abstract class CashReceiptEventBankDepositLine : BusinessObjectBase, ICashReceiptEventBankDepositLine
    {
        public Money Amount { get; set; } = new Money();

        public string Description { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public decimal? UnitCount { get; set; }

        public ITaxTransaction TaxTransaction => null;

        public abstract int DepositedEventId { get; }
    }

    public class CashReceiptEventBankDepositFromReceivePaymentLine : CashReceiptEventBankDepositLine, ICashReceiptEventBankDepositFromReceivePaymentLine
    {
        public int ReceivePaymentEventId { get; set; }

        public override int DepositedEventId => ReceivePaymentEventId;
    }

    public class CashReceiptEventBankDepositFromPayRefundLine : CashReceiptEventBankDepositLine, ICashReceiptEventBankDepositFromPayRefundLine
    {
        public int PayRefundEventId { get; set; }

        public override int DepositedEventId => PayRefundEventId;
    }

    public class CashReceiptEventBankDepositFromCashReceiptLine : CashReceiptEventBankDepositLine, ICashReceiptEventBankDepositFromCashReceiptLine
    {
        public int CashReceiptEventId { get; set; }

        public override int DepositedEventId => CashReceiptEventId;
    }

    public class CashReceiptEventBankDepositFromCashPaymentLine : CashReceiptEventBankDepositLine, ICashReceiptEventBankDepositFromCashPaymentLine
    {
        public int CashPaymentEventId { get; set; }

        public override int DepositedEventId => CashPaymentEventId;
    }
}
