// Stand-in for Huxley's general accounting event (a general journal), its lines and their tax.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A general journal; a foreign currency journal has ForeignCurrencyId, its code and exchange rate set.</summary>
    public interface IGeneralAccountingEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        /// <summary>The journal number (BusinessEvent.Description); a blank one gets the next free number.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        bool DateOccurredIs13Period { get; set; }

        /// <summary>Category record id; null for none.</summary>
        int? CategoryId { get; set; }

        IList<IGeneralAccountingEventLine> Lines { get; }
    }

    public interface IGeneralAccountingEventLine : IBusinessObjectLine
    {
        /// <summary>The tax exclusive amount.</summary>
        Money Amount { get; }

        bool IsCredit { get; set; }

        string Description { get; set; }

        /// <summary>Account record id.</summary>
        int? AccountId { get; set; }

        /// <summary>Job record id; null for none.</summary>
        int? JobId { get; set; }

        /// <summary>The amount in the journal's foreign currency; null for a local currency journal.</summary>
        decimal? AmountForeign { get; set; }

        decimal? UnitCount { get; set; }

        /// <summary>The tax of the line; null for a line without a tax code.</summary>
        ITaxTransaction TaxTransaction { get; }
    }

    public interface ITaxTransaction
    {
        int? TaxCodeId { get; }

        /// <summary>True when the tax is reported as collected (sales), false as paid (purchases).</summary>
        bool IsCollected { get; }

        IList<ITaxTransactionComponent> Component { get; }

        /// <summary>The tax of the transaction: the sum of its components' amounts.</summary>
        Money EffectiveTaxAmount { get; }
    }

    public interface ITaxTransactionComponent
    {
        int? TaxCodeId { get; }

        Money Amount { get; }

        /// <summary>The tax in the foreign currency of a foreign currency sale; null otherwise.</summary>
        decimal? AmountForeign { get; }
    }
}
