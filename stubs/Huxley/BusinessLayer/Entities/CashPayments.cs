// Stand-in for Huxley's transfer event objects: cash payments (spend money), cash receipts (receive money), their lines.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal abstract class TransferEventObject : BusinessObjectBase, IBaseTransferEvent
    {
        public bool IsNew => Id == 0;

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();

        public int? AccountId { get; set; }

        public int? CategoryId { get; set; }

        public int? CardId { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        /// <summary>How the money was moved (the payment's or receipt's event source).</summary>
        public TransactionSourceOption? Source { get; set; }

        public Money Amount => new Money(TransferLines.Sum(l => l.Amount.Value + (l.TaxTransaction?.EffectiveTaxAmount.Value ?? 0m)));

        public Money EffectiveTaxAmount => new Money(TransferLines.Sum(l => l.TaxTransaction?.EffectiveTaxAmount.Value ?? 0m));

        /// <summary>The lines, whatever their kind.</summary>
        public abstract IEnumerable<TransferEventLineObject> TransferLines { get; }

        public abstract TransferEventLineObject NewLine();

        public abstract void AddLine(TransferEventLineObject line);
    }

    internal sealed class CashPaymentEventObject : TransferEventObject, ICashPaymentEvent
    {
        public bool ChequeAlreadyPrinted { get; set; }

        public DocumentAction DocumentActionIntended { get; set; } = DocumentAction.Print;

        public string Address { get; set; }

        public string Text01 { get; set; }

        public string Text02 { get; set; }

        public string Text03 { get; set; }

        public TransactionSourceOption? CashPaymentEventSource { get => Source; set => Source = value; }

        public IList<ICashPaymentEventLine> Lines { get; } = new List<ICashPaymentEventLine>();

        public override IEnumerable<TransferEventLineObject> TransferLines => Lines.Cast<TransferEventLineObject>();

        public override TransferEventLineObject NewLine() => new CashPaymentEventLineObject();

        public override void AddLine(TransferEventLineObject line) => Lines.Add((CashPaymentEventLineObject)line);
    }

    internal sealed class CashReceiptEventObject : TransferEventObject, ICashReceiptEvent
    {
        public TransactionSourceOption? CashReceiptEventSource { get => Source; set => Source = value; }

        public PaymentDetailsVO PaymentBankingDetails { get; set; }

        public bool AccrualSwitchedOn { get; set; } = true;

        public IList<ICashReceiptEventLine> Lines { get; } = new List<ICashReceiptEventLine>();

        public override IEnumerable<TransferEventLineObject> TransferLines => Lines.Cast<TransferEventLineObject>();

        public override TransferEventLineObject NewLine() => new CashReceiptEventLineObject();

        public override void AddLine(TransferEventLineObject line) => Lines.Add((CashReceiptEventLineObject)line);
    }

    internal abstract class TransferEventLineObject : BusinessObjectBase, ITransferEventLine
    {
        public Money Amount { get; } = new Money();

        public string Description { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public decimal? UnitCount { get; set; }

        public ITaxTransaction TaxTransaction { get; set; }
    }

    internal sealed class CashPaymentEventLineObject : TransferEventLineObject, ICashPaymentEventLine
    {
    }

    internal sealed class CashReceiptEventLineObject : TransferEventLineObject, ICashReceiptEventLine
    {
    }
}
