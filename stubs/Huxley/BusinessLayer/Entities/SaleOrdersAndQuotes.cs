// Stand-in for Huxley's sale order and sale quote objects: the fields they share with a sale (SaleDocumentObject) and
// their lines, which are the sale event line objects (SaleEvents.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal abstract class SaleDocumentObject : BusinessObjectBase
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

        /// <summary>The Term row the document was read with; null for a new one.</summary>
        public int? TermsId { get; set; }

        public int? CategoryId { get; set; }

        public int? SalesPersonId { get; set; }

        public int? ReferralSourceId { get; set; }

        public int? ShippingMethodId { get; set; }

        public DocumentActionNumber DocumentActionIntended { get; set; }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();

        public string ForeignCurrencyCode { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public bool IsForeignSale => ForeignCurrencyId != null;

        /// <summary>The lines in order, as the objects the sale service makes (anything else is refused on save).</summary>
        internal abstract IEnumerable<object> LineList { get; }

        internal abstract void AddLine(SaleEventLineObject line);
    }

    internal sealed class SaleOrderObject : SaleDocumentObject, ISaleOrder
    {
        public SaleOrderStatus Status { get; set; } = SaleOrderStatus.Open;

        public IList<ISaleOrderLineBase> Lines { get; } = new List<ISaleOrderLineBase>();

        public Money PaidToDate { get; } = new Money();

        public decimal PaidToDateForeign { get; set; }

        internal override IEnumerable<object> LineList => Lines;

        internal override void AddLine(SaleEventLineObject line) => Lines.Add(line);
    }

    internal sealed class SaleQuoteObject : SaleDocumentObject, ISaleQuote
    {
        public SaleQuoteStatus Status { get; set; }

        public IList<ISaleQuoteLineBase> Lines { get; } = new List<ISaleQuoteLineBase>();

        internal override IEnumerable<object> LineList => Lines;

        internal override void AddLine(SaleEventLineObject line) => Lines.Add(line);
    }
}
