// Stand-in for Huxley's customer payment business objects as the adapter sees them: a receive payment (money received
// from a customer, applied to sales and orders), a settle sale return (the credit of a credit sale applied to sales and
// orders: a credit settlement), a pay refund (the credit of a sale paid back to the customer), their lines, and the
// bank deposit lines that take undeposited payments, refunds, surcharges and merchant fees to the bank.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// Money received from a customer (a BusinessEvent row of type 3) into an account, applied to sales and orders by its
    /// lines. Amount is the total applied.
    /// </summary>
    public interface IReceivePaymentEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        bool IsNew { get; }

        /// <summary>Set on a new payment to choose its UID.</summary>
        Guid? UID { get; set; }

        /// <summary>The payment provider's transaction (an online payment); null for none.</summary>
        Guid? TransactionUID { get; set; }

        /// <summary>The receipt number; a blank one gets the next number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        /// <summary>The account the money is deposited to (a bank account or the undeposited funds).</summary>
        int? AccountId { get; set; }

        TransactionSourceOption? PaymentSource { get; set; }

        PaymentDetailsVO PaymentBankingDetails { get; set; }

        Money Amount { get; }

        IList<IReceivePaymentEventLineBase> Lines { get; }
    }

    /// <summary>
    /// The credit of a credit sale (SaleEventId) applied to sales and orders (a BusinessEvent row of type 26).
    /// </summary>
    public interface ISettleSaleReturnEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The credit sale whose credit is applied.</summary>
        int? SaleEventId { get; }

        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        int? CategoryId { get; set; }

        int? AccountId { get; set; }

        IList<ISettleSaleReturnEventLineBase> Lines { get; }
    }

    /// <summary>The kind of a credit settlement line (BusinessEventLine.Type of a settle sale return's line).</summary>
    public enum HuxleyCreditSettlementLineType
    {
        Invoice = 45,
        Order = 46,
        Deposit = 47
    }
}

namespace VALNEVIK.Huxley.API.Entities.Events
{
    /// <summary>
    /// The credit of a sale paid back to the customer (a BusinessEvent row of type 8) from an account; its lines name the
    /// sales refunded.
    /// </summary>
    public interface IPayRefundEvent : IAggregateRoot
    {
        bool IsNew { get; }

        Guid? UID { get; }

        Guid? TransactionUID { get; set; }

        /// <summary>The refund number; a blank one gets the next number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        /// <summary>The account the refund is paid from.</summary>
        int? AccountId { get; set; }

        /// <summary>The payee as printed: the customer's name and address.</summary>
        string Address { get; set; }

        bool ChequeAlreadyPrinted { get; set; }

        DocumentAction DocumentActionIntended { get; set; }

        TransactionSourceOption? RefundSource { get; set; }

        Money Amount { get; }

        IList<IPayRefundForSaleEventLine> Lines { get; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>A line with an amount, and its amount in the foreign currency of a foreign transaction.</summary>
    public interface IAmountsLine
    {
        Money Amount { get; }

        decimal? AmountForeign { get; set; }
    }

    public interface IReceivePaymentEventLineBase : IBusinessObjectLine, IAmountsLine
    {
        /// <summary>The account the amount is taken from (the receivables, or the deposits collected for an order).</summary>
        int? AccountId { get; set; }
    }

    public interface IReceivePaymentToSaleEventLine : IReceivePaymentEventLineBase
    {
        int? SaleEventId { get; set; }
    }

    public interface IReceivePaymentToSaleOrderLine : IReceivePaymentEventLineBase
    {
        int? SaleOrderId { get; set; }
    }

    public interface ISettleSaleReturnEventLineBase : IBusinessObjectLine
    {
        int? AccountId { get; set; }

        Money Amount { get; }
    }

    public interface ISettleSaleReturnToSaleEventLine : ISettleSaleReturnEventLineBase
    {
        int? SaleEventId { get; set; }
    }

    public interface ISettleSaleReturnToSaleOrderLine : ISettleSaleReturnEventLineBase
    {
        int? SaleOrderId { get; set; }
    }

    public interface IPayRefundForSaleEventLine : IBusinessObjectLine
    {
        int? AccountId { get; set; }

        string Description { get; set; }

        int? SaleEventId { get; set; }

        Money Amount { get; }
    }

    /// <summary>A line of a bank deposit: the money of an undeposited event (DepositedEventId) taken to the bank.</summary>
    public interface ICashReceiptEventBankDepositLine : ICashReceiptEventLine
    {
        int DepositedEventId { get; }
    }

    public interface ICashReceiptEventBankDepositFromReceivePaymentLine : ICashReceiptEventBankDepositLine
    {
        int ReceivePaymentEventId { get; set; }
    }

    public interface ICashReceiptEventBankDepositFromPayRefundLine : ICashReceiptEventBankDepositLine
    {
        int PayRefundEventId { get; set; }
    }

    public interface ICashReceiptEventBankDepositFromCashReceiptLine : ICashReceiptEventBankDepositLine
    {
        int CashReceiptEventId { get; set; }
    }

    public interface ICashReceiptEventBankDepositFromCashPaymentLine : ICashReceiptEventBankDepositLine
    {
        int CashPaymentEventId { get; set; }
    }
}
