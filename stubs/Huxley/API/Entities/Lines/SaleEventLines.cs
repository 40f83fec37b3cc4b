// Stand-in for Huxley's lines of a sale event (an invoice): header and subtotal lines, and the financial lines that carry
// an amount, an account and tax (service, item, professional, miscellaneous, time billing and freight lines). Each is a
// BusinessEventLine row of the sale; its Type is the kind (see SaleEventServices.cs).
using System;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>A line that carries tax.</summary>
    public interface IFinancialLineBase : IBusinessObjectLine
    {
        /// <summary>The tax of the line; null for a line without a tax code.</summary>
        ITaxTransaction TaxTransaction { get; }
    }

    /// <summary>Any line of a sale.</summary>
    public interface ISaleEventLineBase : IBusinessObjectLine
    {
        string Description { get; set; }

        /// <summary>The date of the work (professional and time billing lines); null for none.</summary>
        DateTime? Date { get; set; }
    }

    /// <summary>A line of a sale with an amount: credited to its account when the sale is posted, with its tax.</summary>
    public interface ISaleEventFinancialLine : ISaleEventLineBase, IFinancialLineBase
    {
        /// <summary>The tax exclusive amount, in the local currency.</summary>
        Money Amount { get; }

        /// <summary>The tax exclusive amount in the sale's foreign currency; null for a local currency sale.</summary>
        decimal? AmountForeign { get; set; }

        /// <summary>Record id of the income account; null for none.</summary>
        int? AccountId { get; set; }

        /// <summary>Job record id; null for none.</summary>
        int? JobId { get; set; }
    }

    /// <summary>A service line: an amount, optionally as units times a unit price less a discount.</summary>
    public interface ISaleEventLine : ISaleEventFinancialLine
    {
        decimal? UnitCount { get; set; }

        string UnitOfMeasure { get; set; }

        /// <summary>The tax exclusive unit price.</summary>
        decimal? UnitAmount { get; set; }

        decimal? UnitAmountForeign { get; set; }

        /// <summary>The tax inclusive unit price of a tax inclusive sale; null otherwise.</summary>
        decimal? UnitAmountInclusive { get; set; }

        decimal? UnitAmountInclusiveForeign { get; set; }

        decimal? PercentDiscount { get; set; }
    }

    /// <summary>An item line: units of an item sold from a location.</summary>
    public interface ISaleEventItemLine : ISaleEventFinancialLine
    {
        /// <summary>Item record id.</summary>
        int? ItemId { get; set; }

        /// <summary>Location record id the item is sold from; null for none.</summary>
        int? LocationId { get; set; }

        /// <summary>The quantity shipped.</summary>
        decimal UnitCount { get; set; }

        string UnitOfMeasure { get; set; }

        decimal PercentDiscount { get; set; }

        /// <summary>The tax exclusive total of the line (the line's Amount).</summary>
        Money TotalAmount { get; }

        decimal? TotalAmountForeign { get; set; }

        /// <summary>The tax exclusive unit price.</summary>
        Money UnitAmount { get; }

        decimal? UnitAmountForeign { get; set; }

        decimal? UnitAmountInclusive { get; set; }

        decimal? UnitAmountInclusiveForeign { get; set; }
    }

    /// <summary>A professional line: an amount for work of a date.</summary>
    public interface ISaleEventProfessionalLine : ISaleEventFinancialLine
    {
    }

    /// <summary>A miscellaneous line: an amount.</summary>
    public interface ISaleEventMiscellaneousLine : ISaleEventFinancialLine
    {
    }

    /// <summary>A time billing line: hours of an activity at a rate.</summary>
    public interface ISaleEventTimeBillingLine : ISaleEventFinancialLine
    {
        /// <summary>Activity record id.</summary>
        int? ActivityId { get; set; }

        /// <summary>The hours.</summary>
        decimal UnitCount { get; set; }

        /// <summary>The tax exclusive rate.</summary>
        Money UnitAmount { get; }

        decimal? UnitAmountInclusive { get; set; }
    }

    /// <summary>The freight charged on the sale (one line at most).</summary>
    public interface ISaleEventFreightLine : ISaleEventFinancialLine
    {
    }

    /// <summary>A header line: a description above the lines that follow it.</summary>
    public interface ISaleEventHeaderLine : ISaleEventLineBase
    {
    }

    /// <summary>A subtotal line: the total of the financial lines since the last subtotal, worked out when the sale is saved.</summary>
    public interface ISaleEventSubTotalLine : ISaleEventLineBase
    {
    }
}
