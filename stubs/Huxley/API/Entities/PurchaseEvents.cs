// Stand-in for Huxley's purchase event (a bill from a supplier) business object: a BusinessEvent row of type 7 with its
// lines (see BusinessLayer/Services/PurchaseEventServices.cs for the rows).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// A purchase (a bill from a supplier). Amounts of a foreign currency purchase (ForeignCurrencyId set) are in the local
    /// currency, the foreign ones in the ...Foreign members.
    /// </summary>
    public interface IPurchaseEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        /// <summary>True until the purchase is saved.</summary>
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The purchase number; a blank one gets the next free number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        /// <summary>Card record id of the supplier.</summary>
        int? CardId { get; set; }

        /// <summary>The supplier's invoice number.</summary>
        string ReferenceForCard { get; set; }

        /// <summary>The ship to address.</summary>
        string Address { get; set; }

        string Comment { get; set; }

        DateTime? PromisedDate { get; set; }

        /// <summary>The journal memo.</summary>
        string Memo { get; set; }

        /// <summary>The purchase's own credit terms.</summary>
        ICreditTerms CreditTerms { get; }

        int? CategoryId { get; set; }

        int? ShippingMethodId { get; set; }

        /// <summary>Record id of the payables account the purchase is owed in (the linked trade creditors account).</summary>
        int? AccountId { get; set; }

        /// <summary>Whether the purchase is reported as a taxable payment; null for not set.</summary>
        bool? TaxablePaymentsReporting { get; set; }

        DocumentActionNumber DocumentActionIntended { get; set; }

        /// <summary>Record id of the purchase order the bill was made from; null for none.</summary>
        int? SourcePurchaseOrderId { get; set; }

        /// <summary>Named values of the purchase (EventPropertyKeys), such as IsTaxInclusiveOnScreen and Layout.</summary>
        IDictionary<string, PropertyObject> Properties { get; }

        /// <summary>The lines in order, the freight line included.</summary>
        IList<IPurchaseEventLineBase> Lines { get; }

        bool IsForeignPurchase { get; }

        /// <summary>What has been paid of the purchase (BusinessEvent.AppliedAmount).</summary>
        Money PaidToDate { get; }

        decimal PaidToDateForeign { get; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>Any line of a purchase.</summary>
    public interface IPurchaseEventLineBase : IBusinessObjectLine
    {
        string Description { get; set; }
    }

    /// <summary>A line of a purchase with an amount: debited to its account when the purchase is posted, with its tax.</summary>
    public interface IPurchaseEventFinancialLine : IPurchaseEventLineBase, IFinancialLineBase
    {
        /// <summary>The tax exclusive amount, in the local currency.</summary>
        Money Amount { get; }

        decimal? AmountForeign { get; set; }

        /// <summary>Record id of the expense (or asset) account; null for none.</summary>
        int? AccountId { get; set; }

        int? JobId { get; set; }
    }

    /// <summary>A service line: an amount, optionally as units times a unit price less a discount.</summary>
    public interface IPurchaseEventLine : IPurchaseEventFinancialLine
    {
        decimal? UnitCount { get; set; }

        string UnitOfMeasure { get; set; }

        decimal? UnitAmount { get; set; }

        decimal? UnitAmountForeign { get; set; }

        decimal? UnitAmountInclusive { get; set; }

        decimal? UnitAmountInclusiveForeign { get; set; }

        decimal? PercentDiscount { get; set; }
    }

    /// <summary>An item line: units of an item received at a location.</summary>
    public interface IPurchaseEventItemLine : IPurchaseEventFinancialLine
    {
        int? ItemId { get; set; }

        int? LocationId { get; set; }

        /// <summary>The quantity received.</summary>
        decimal UnitCount { get; set; }

        string UnitOfMeasure { get; set; }

        decimal PercentDiscount { get; set; }

        /// <summary>The tax exclusive total of the line (the line's Amount).</summary>
        Money TotalAmount { get; }

        decimal? TotalAmountForeign { get; set; }

        Money UnitAmount { get; }

        decimal? UnitAmountForeign { get; set; }

        decimal? UnitAmountInclusive { get; set; }

        decimal? UnitAmountInclusiveForeign { get; set; }
    }

    /// <summary>A professional line: an amount for work of a date.</summary>
    public interface IPurchaseEventProfessionalLine : IPurchaseEventFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface IPurchaseEventMiscellaneousLine : IPurchaseEventFinancialLine
    {
    }

    /// <summary>The freight paid on the purchase (one line at most).</summary>
    public interface IPurchaseEventFreightLine : IPurchaseEventFinancialLine
    {
    }

    public interface IPurchaseEventHeaderLine : IPurchaseEventLineBase
    {
    }

    public interface IPurchaseEventSubTotalLine : IPurchaseEventLineBase
    {
    }
}
