// Stand-in for Huxley's sale event (invoice) objects: the sale, its lines (the freight line is SaleEventFreightLine, the
// type the adapter recognises in validation results) and its payment schedule. The lines are also those of sale orders and
// quotes (SaleOrdersAndQuotes.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Events;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    /// <summary>A sale as the business layer holds it: its number, customer, currency and amounts as read from its row
    /// (CachedAmount, CachedTaxAmount, AppliedAmount and AllocatedAmount are those of the row when the sale was read).</summary>
    public abstract class SaleEvent : BusinessObjectBase
    {
        public string EventId { get; set; }

        public int? CardId { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public bool IsForeignSale => ForeignCurrencyId != null;

        public decimal CachedAmount { get; internal set; }

        public decimal CachedTaxAmount { get; internal set; }

        public decimal AppliedAmount { get; internal set; }

        public decimal AllocatedAmount { get; internal set; }
    }

    internal sealed class SaleEventObject : SaleEvent, ISAPISaleEvent, ISupportEInvoiceEvents
    {
        public bool IsNew => Id == 0;

        public DateTime DateOccurred { get; set; }

        public string ReferenceForCard { get; set; }

        public string Address { get; set; }

        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public string Memo { get; set; }

        public ICreditTerms CreditTerms { get; } = new CreditTermsObject();

        public int? CategoryId { get; set; }

        public int? SalesPersonId { get; set; }

        public int? ReferralSourceId { get; set; }

        public int? ShippingMethodId { get; set; }

        public int? AccountId { get; set; }

        public DocumentActionNumber DocumentActionIntended { get; set; }

        public int? OnlinePaymentMethod { get; set; }

        public bool CanApplySurcharge
        {
            get => Flag(EventPropertyKeys.CanApplySurcharge);
            set => Properties[EventPropertyKeys.CanApplySurcharge] = new PropertyObject(value);
        }

        public bool CanApplyBPay
        {
            get => Flag(EventPropertyKeys.CanApplyBPay);
            set => Properties[EventPropertyKeys.CanApplyBPay] = new PropertyObject(value);
        }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();

        public IList<ISaleEventLineBase> Lines { get; } = new List<ISaleEventLineBase>();

        public IList<InvoicePaymentSchedule> PaymentSchedules { get; } = new List<InvoicePaymentSchedule>();

        public string ForeignCurrencyCode { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public Money PaidToDate { get; } = new Money();

        public Money Amount => new Money(FinancialLines.Sum(l => l.Amount.Value + EffectiveTax(l.TaxTransaction)));

        public decimal PaidToDateForeign { get; set; }

        public int? SourceSaleOrderId { get; set; }

        public IList<IEInvoiceEvent> EInvoiceEvents { get; } = new List<IEInvoiceEvent>();

        public void AddEInvoiceEvent(IEInvoiceEvent eInvoiceEvent)
            => EInvoiceEvents.Add(eInvoiceEvent ?? throw new ArgumentNullException(nameof(eInvoiceEvent)));

        /// <summary>The financial lines (those with an amount, an account and tax), in order.</summary>
        public IEnumerable<SaleEventFinancialLineObject> FinancialLines => Lines.OfType<SaleEventFinancialLineObject>();

        private static decimal EffectiveTax(ITaxTransaction taxTransaction) => taxTransaction?.Component.Sum(c => c.Amount.Value) ?? 0m;

        private bool Flag(string key) => Properties.TryGetValue(key, out var property) && property?.Value is bool flag && flag;
    }

    /// <summary>Any line of a sale; LineType is its BusinessEventLine.Type.</summary>
    public abstract class SaleEventLineObject : BusinessObjectBase, ISaleEventLineBase, ISaleOrderLineBase, ISaleQuoteLineBase
    {
        internal SaleEventLineObject()
        {
        }

        public bool IsNew => Id == 0;

        public string Description { get; set; }

        public DateTime? Date { get; set; }

        internal abstract int LineType { get; }
    }

    /// <summary>A line with an amount, an account, a job and tax.</summary>
    public abstract class SaleEventFinancialLineObject : SaleEventLineObject, ISaleEventFinancialLine, ISaleOrderFinancialLine, ISaleQuoteFinancialLine
    {
        internal SaleEventFinancialLineObject()
        {
        }

        public Money Amount { get; } = new Money();

        public decimal? AmountForeign { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public ITaxTransaction TaxTransaction { get; set; }

        /// <summary>The quantity of the line (units, items shipped or hours); null for a line without one.</summary>
        internal virtual decimal? Quantity => null;
    }

    internal sealed class SaleEventServiceLineObject : SaleEventFinancialLineObject, ISaleEventLine, ISaleOrderLine, ISaleQuoteLine
    {
        internal override int LineType => SaleEventLineTypes.Service;

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? UnitAmount { get; set; }

        public decimal? UnitAmountForeign { get; set; }

        public decimal? UnitAmountInclusive { get; set; }

        public decimal? UnitAmountInclusiveForeign { get; set; }

        public decimal? PercentDiscount { get; set; }

        internal override decimal? Quantity => UnitCount;
    }

    internal sealed class SaleEventItemLineObject : SaleEventFinancialLineObject, ISaleEventItemLine, ISaleOrderItemLine, ISaleQuoteItemLine
    {
        internal override int LineType => SaleEventLineTypes.Item;

        public int? ItemId { get; set; }

        public int? LocationId { get; set; }

        public decimal UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal PercentDiscount { get; set; }

        public Money TotalAmount => Amount;

        public decimal? TotalAmountForeign { get => AmountForeign; set => AmountForeign = value; }

        public Money UnitAmount { get; } = new Money();

        public decimal? UnitAmountForeign { get; set; }

        public decimal? UnitAmountInclusive { get; set; }

        public decimal? UnitAmountInclusiveForeign { get; set; }

        internal override decimal? Quantity => UnitCount;
    }

    internal sealed class SaleEventProfessionalLineObject : SaleEventFinancialLineObject, ISaleEventProfessionalLine, ISaleOrderProfessionalLine, ISaleQuoteProfessionalLine
    {
        internal override int LineType => SaleEventLineTypes.Professional;
    }

    internal sealed class SaleEventMiscellaneousLineObject : SaleEventFinancialLineObject, ISaleEventMiscellaneousLine, ISaleOrderMiscellaneousLine, ISaleQuoteMiscellaneousLine
    {
        internal override int LineType => SaleEventLineTypes.Miscellaneous;
    }

    internal sealed class SaleEventTimeBillingLineObject : SaleEventFinancialLineObject, ISaleEventTimeBillingLine, ISaleOrderTimeBillingLine, ISaleQuoteTimeBillingLine
    {
        internal override int LineType => SaleEventLineTypes.TimeBilling;

        public int? ActivityId { get; set; }

        public decimal UnitCount { get; set; }

        public Money UnitAmount { get; } = new Money();

        public decimal? UnitAmountInclusive { get; set; }

        internal override decimal? Quantity => UnitCount;
    }

    public sealed class SaleEventFreightLine : SaleEventFinancialLineObject, ISaleEventFreightLine, ISaleOrderFreightLine, ISaleQuoteFreightLine
    {
        internal SaleEventFreightLine()
        {
        }

        internal override int LineType => SaleEventLineTypes.Freight;
    }

    internal sealed class SaleEventHeaderLineObject : SaleEventLineObject, ISaleEventHeaderLine, ISaleOrderHeaderLine, ISaleQuoteHeaderLine
    {
        internal override int LineType => SaleEventLineTypes.Header;
    }

    internal sealed class SaleEventSubTotalLineObject : SaleEventLineObject, ISaleEventSubTotalLine, ISaleOrderSubTotalLine, ISaleQuoteSubTotalLine
    {
        internal override int LineType => SaleEventLineTypes.SubTotal;

        /// <summary>The tax exclusive total of the financial lines since the last subtotal (worked out on save).</summary>
        public Money Amount { get; } = new Money();
    }

    /// <summary>BusinessEventLine.Type of the lines of a sale.</summary>
    internal static class SaleEventLineTypes
    {
        public const int Item = 1;
        public const int Service = 2;
        public const int Professional = 3;
        public const int Miscellaneous = 4;
        public const int TimeBilling = 6;
        public const int Header = 7;
        public const int SubTotal = 8;
        public const int Freight = 10;
    }

    /// <summary>An instalment of a sale's payment schedule.</summary>
    public class InvoicePaymentSchedule
    {
        public int InstallmentNumber { get; set; }

        public string Description { get; set; }

        public PaymentScheduleType Type { get; set; }

        public decimal ReceivableAmount { get; set; }

        public decimal ReceivedAmount { get; set; }

        public DateTime? DueDate { get; set; }

        public PaymentScheduleStatus? ScheduleStatus { get; set; }
    }
}
