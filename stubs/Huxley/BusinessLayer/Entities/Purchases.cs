// Stand-in for Huxley's purchase objects: a bill (purchase event) and a purchase order, and the lines both are made of
// (the same line objects serve a bill and an order). See PurchaseServices.cs for their rows.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    /// <summary>What a bill and a purchase order share: the supplier, terms, currency and amounts paid.</summary>
    internal abstract class PurchaseObjectBase : BusinessObjectBase
    {
        public bool IsNew => Id == 0;

        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public int? CardId { get; set; }

        public string ReferenceForCard { get; set; }

        public string Address { get; set; }

        public string Comment { get; set; }

        public DateTime? PromisedDate { get; set; }

        public string Memo { get; set; }

        public ICreditTerms CreditTerms { get; } = new CreditTermsObject();

        public int? CategoryId { get; set; }

        public int? ShippingMethodId { get; set; }

        public bool? TaxablePaymentsReporting { get; set; }

        public DocumentActionNumber DocumentActionIntended { get; set; }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public bool IsForeignPurchase => ForeignCurrencyId != null;

        public Money PaidToDate { get; } = new Money();

        public decimal PaidToDateForeign { get; set; }

        /// <summary>The lines in order, as the service's line objects.</summary>
        internal abstract IList<PurchaseLineObject> LineObjects { get; }

        public IEnumerable<PurchaseFinancialLineObject> FinancialLines => LineObjects.OfType<PurchaseFinancialLineObject>();
    }

    /// <summary>A bill: a BusinessEvent row of type 7.</summary>
    internal sealed class PurchaseEventObject : PurchaseObjectBase, IPurchaseEvent
    {
        public int? AccountId { get; set; }

        public int? SourcePurchaseOrderId { get; set; }

        public IList<IPurchaseEventLineBase> Lines { get; } = new List<IPurchaseEventLineBase>();

        internal override IList<PurchaseLineObject> LineObjects => Lines.Cast<PurchaseLineObject>().ToList();
    }

    /// <summary>A purchase order: a PurchaseOrder row.</summary>
    internal sealed class PurchaseOrderObject : PurchaseObjectBase, IPurchaseOrder
    {
        public PurchaseOrderStatus Status { get; set; } = PurchaseOrderStatus.Open;

        public IList<IPurchaseOrderLineBase> Lines { get; } = new List<IPurchaseOrderLineBase>();

        internal override IList<PurchaseLineObject> LineObjects => Lines.Cast<PurchaseLineObject>().ToList();
    }

    /// <summary>Any line of a bill or purchase order.</summary>
    internal abstract class PurchaseLineObject : BusinessObjectBase, IPurchaseEventLineBase, IPurchaseOrderLineBase
    {
        public bool IsNew => Id == 0;

        public string Description { get; set; }

        public DateTime? Date { get; set; }

        /// <summary>The kind of line (a PurchaseLineKinds value), which each table codes in its own way.</summary>
        internal abstract PurchaseLineKind Kind { get; }
    }

    /// <summary>A line with an amount, an account, a job and tax.</summary>
    internal abstract class PurchaseFinancialLineObject : PurchaseLineObject, IPurchaseEventFinancialLine, IPurchaseOrderFinancialLine
    {
        public Money Amount { get; } = new Money();

        public decimal? AmountForeign { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public ITaxTransaction TaxTransaction { get; set; }

        /// <summary>The line's quantity (units or items); null for a line without one.</summary>
        internal virtual decimal? Quantity => null;
    }

    internal sealed class PurchaseServiceLineObject : PurchaseFinancialLineObject, IPurchaseEventLine, IPurchaseOrderLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Service;

        public decimal? UnitCount { get; set; }

        public string UnitOfMeasure { get; set; }

        public decimal? UnitAmount { get; set; }

        public decimal? UnitAmountForeign { get; set; }

        public decimal? UnitAmountInclusive { get; set; }

        public decimal? UnitAmountInclusiveForeign { get; set; }

        public decimal? PercentDiscount { get; set; }

        internal override decimal? Quantity => UnitCount;
    }

    internal sealed class PurchaseItemLineObject : PurchaseFinancialLineObject, IPurchaseEventItemLine, IPurchaseOrderItemLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Item;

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

    internal sealed class PurchaseProfessionalLineObject : PurchaseFinancialLineObject, IPurchaseEventProfessionalLine, IPurchaseOrderProfessionalLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Professional;
    }

    internal sealed class PurchaseMiscellaneousLineObject : PurchaseFinancialLineObject, IPurchaseEventMiscellaneousLine, IPurchaseOrderMiscellaneousLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Miscellaneous;
    }

    internal sealed class PurchaseFreightLineObject : PurchaseFinancialLineObject, IPurchaseEventFreightLine, IPurchaseOrderFreightLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Freight;
    }

    internal sealed class PurchaseHeaderLineObject : PurchaseLineObject, IPurchaseEventHeaderLine, IPurchaseOrderHeaderLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.Header;
    }

    internal sealed class PurchaseSubTotalLineObject : PurchaseLineObject, IPurchaseEventSubTotalLine, IPurchaseOrderSubTotalLine
    {
        internal override PurchaseLineKind Kind => PurchaseLineKind.SubTotal;
    }

    internal enum PurchaseLineKind
    {
        Service,
        Item,
        Professional,
        Miscellaneous,
        Freight,
        Header,
        SubTotal
    }
}
