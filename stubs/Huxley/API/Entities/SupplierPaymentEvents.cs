// Stand-in for Huxley's supplier payment business objects as the adapter sees them: a pay bill (money paid to a supplier,
// applied to bills and purchase orders), a settle purchase return (the debit of a bill in debit applied to bills and
// purchase orders: a debit settlement), a receive refund (the debit of a bill paid back by the supplier), and their lines.
// See BusinessLayer/Services/SupplierPaymentServices.cs for the rows.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>An event whose lines are of the type TLine.</summary>
    public interface IBaseTransferEvent<TLine>
    {
        IList<TLine> Lines { get; }
    }

    /// <summary>
    /// Money paid to a supplier (a BusinessEvent row of type 17) from an account, applied to bills and purchase orders by its
    /// lines. Text01 is the statement particulars (text) of an electronic payment, Text02 and Text03 New Zealand's code and
    /// reference.
    /// </summary>
    public interface IPayBillEvent : IAggregateRoot, IForeignCurrencyDetails, IBaseTransferEvent<IPayBillEventLineBase>
    {
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The payment (cheque) number; a blank one gets the account's next number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        /// <summary>The account the money is paid from.</summary>
        int? AccountId { get; set; }

        /// <summary>The payee as printed: the supplier's name and address.</summary>
        string Address { get; set; }

        DocumentActionNumber DocumentActionIntended { get; set; }

        string Text01 { get; set; }

        string Text02 { get; set; }

        string Text03 { get; set; }

        Money Amount { get; }
    }

    /// <summary>The lines of a pay bill, as Huxley keeps them.</summary>
    public class PayBillEventLineColl : List<IPayBillEventLineBase>
    {
    }

    /// <summary>
    /// The debit of a bill in debit (a debit note: PurchaseEventId) applied to bills and purchase orders (a BusinessEvent row
    /// of type 27).
    /// </summary>
    public interface ISettlePurchaseReturnEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The bill in debit whose debit is applied.</summary>
        int? PurchaseEventId { get; }

        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        int? CategoryId { get; set; }

        int? AccountId { get; set; }

        IList<ISettlePurchaseReturnEventLineBase> Lines { get; }
    }

    /// <summary>
    /// The debit of a bill paid back by the supplier (a BusinessEvent row of type 21) into an account; its line names the bill.
    /// </summary>
    public interface IReceiveRefundEvent : IAggregateRoot
    {
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The refund number; a blank one gets the next number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CardId { get; set; }

        /// <summary>The account the refund is deposited to (a bank account or the undeposited funds).</summary>
        int? AccountId { get; set; }

        PaymentDetailsVO PaymentBankingDetails { get; set; }

        Money Amount { get; }

        IList<IReceiveRefundEventLine> Lines { get; }
    }

    /// <summary>What a discount taken on a supplier payment is settled against: a bill or a purchase order.</summary>
    public enum PurchaseRegisterType
    {
        Bill,
        PurchaseOrder
    }

    public static class AggregateIdentityExtensions
    {
        /// <summary>The UID of a saved pay bill.</summary>
        public static Guid IdentityUID(this IPayBillEvent payBill) => payBill?.UID ?? Guid.Empty;
    }
}

namespace VALNEVIK.Huxley.API
{
    /// <summary>Which window made (dirtied) an event, as its CreatedByScreen property holds it.</summary>
    public static class DirtyFlagSet
    {
        public enum DirtiedBy
        {
            PayBill = 17,
            PIR = 27
        }
    }
}

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    public interface IPayBillEventLineBase : IBusinessObjectLine, IAmountsLine
    {
        /// <summary>The account the amount is paid off (the payables, or the deposits paid on an order).</summary>
        int? AccountId { get; set; }
    }

    public interface IPayBillToPurchaseEventLine : IPayBillEventLineBase
    {
        int? PurchaseEventId { get; set; }
    }

    public interface IPayBillToPurchaseOrderLine : IPayBillEventLineBase
    {
        int? PurchaseOrderId { get; set; }
    }

    public interface ISettlePurchaseReturnEventLineBase : IBusinessObjectLine
    {
        int? AccountId { get; set; }

        Money Amount { get; }
    }

    public interface ISettlePurchaseReturnToPurchaseEventLine : ISettlePurchaseReturnEventLineBase
    {
        int? PurchaseEventId { get; set; }
    }

    public interface ISettlePurchaseReturnToPurchaseOrderLine : ISettlePurchaseReturnEventLineBase
    {
        int? PurchaseOrderId { get; set; }
    }

    public interface IReceiveRefundEventLine : IBusinessObjectLine
    {
        int? AccountId { get; set; }

        int? PurchaseEventId { get; set; }

        Money Amount { get; }
    }
}
