// Stand-in for Huxley's general accounting event (general journal) objects: the event, its lines and their tax.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    internal sealed class GeneralAccountingEventObject : BusinessObjectBase, IGeneralAccountingEvent
    {
        public string EventId { get; set; }

        public DateTime DateOccurred { get; set; }

        public string Memo { get; set; }

        public bool DateOccurredIs13Period { get; set; }

        public int? CategoryId { get; set; }

        public int? ForeignCurrencyId { get; set; }

        public string ForeignCurrencyCode { get; set; }

        public decimal? CurrencyExchangeRate { get; set; }

        public IList<IGeneralAccountingEventLine> Lines { get; } = new List<IGeneralAccountingEventLine>();
    }

    internal sealed class GeneralAccountingEventLineObject : BusinessObjectBase, IGeneralAccountingEventLine
    {
        public Money Amount { get; } = new Money();

        public bool IsCredit { get; set; }

        public string Description { get; set; }

        public int? AccountId { get; set; }

        public int? JobId { get; set; }

        public decimal? AmountForeign { get; set; }

        public decimal? UnitCount { get; set; }

        public ITaxTransaction TaxTransaction { get; set; }
    }

    internal sealed class TaxTransactionObject : ITaxTransaction
    {
        public TaxTransactionObject(int? taxCodeId, bool isCollected)
        {
            TaxCodeId = taxCodeId;
            IsCollected = isCollected;
        }

        public int? TaxCodeId { get; }

        public bool IsCollected { get; }

        public IList<ITaxTransactionComponent> Component { get; } = new List<ITaxTransactionComponent>();

        public Money EffectiveTaxAmount => new Money(Component.Sum(c => c.Amount.Value));
    }

    internal sealed class TaxTransactionComponentObject : ITaxTransactionComponent
    {
        public TaxTransactionComponentObject(int? taxCodeId, decimal amount)
        {
            TaxCodeId = taxCodeId;
            Amount.Value = amount;
        }

        public int? TaxCodeId { get; }

        public Money Amount { get; } = new Money();

        public decimal? AmountForeign { get; set; }
    }
}
