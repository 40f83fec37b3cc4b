// Stand-in for Huxley's supplier payment objects: pay bills, settle purchase returns (debit settlements) and receive
// refunds; their lines are payment lines (CustomerPayments.cs) naming a bill (PurchaseEventId) or a purchase order.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class PayBillEventObject : BusinessObjectBase, IPayBillEvent
    {
        public bool IsNew => Id == 0;

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? AccountId { get; set; }

        public string Address { get; set; }

        public DocumentActionNumber DocumentActionIntended { get; set; }

        public string Text01 { get; set; }

        public string Text02 { get; set; }

        public string Text03 { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public Money Amount => new Money(Lines.Sum(l => l.Amount.Value));

        public IList<IPayBillEventLineBase> Lines { get; } = new PayBillEventLineColl();
    }

    /// <summary>A line of a pay bill paying a bill (PurchaseEventId; 0 for the finance charge the container records with it).</summary>
    public sealed class PayBillToPurchaseEventLine : PaymentLineObject
    {
    }

    internal sealed class SettlePurchaseReturnEventObject : BusinessObjectBase, ISettlePurchaseReturnEvent
    {
        public bool IsNew => Id == 0;

        public int? PurchaseEventId { get; set; }

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? CategoryId { get; set; }

        public int? AccountId { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public IList<ISettlePurchaseReturnEventLineBase> Lines { get; } = new List<ISettlePurchaseReturnEventLineBase>();
    }

    internal sealed class ReceiveRefundEventObject : BusinessObjectBase, IReceiveRefundEvent
    {
        public bool IsNew => Id == 0;

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public int? CardId { get; set; }

        public int? AccountId { get; set; }

        public PaymentDetailsVO PaymentBankingDetails { get; set; }

        public Money Amount => new Money(Lines.Sum(l => l.Amount.Value));

        public IList<IReceiveRefundEventLine> Lines { get; } = new List<IReceiveRefundEventLine>();
    }
}
