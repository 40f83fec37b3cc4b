// Stand-in for Huxley's purchase order business object: a PurchaseOrder row with its PurchaseOrderLine rows (see
// BusinessLayer/Services/PurchaseOrderServices.cs for the rows).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// An order to a supplier. Amounts of a foreign currency order (ForeignCurrencyId set) are in the local currency, the
    /// foreign ones in the ...Foreign members.
    /// </summary>
    public interface IPurchaseOrder : IAggregateRoot, IForeignCurrencyDetails
    {
        bool IsNew { get; }

        /// <summary>A UID set on a new order is the one it is saved with.</summary>
        Guid? UID { get; set; }

        /// <summary>The order number; a blank one gets the next free number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        int? CardId { get; set; }

        string ReferenceForCard { get; set; }

        string Address { get; set; }

        string Comment { get; set; }

        DateTime? PromisedDate { get; set; }

        string Memo { get; set; }

        ICreditTerms CreditTerms { get; }

        int? CategoryId { get; set; }

        int? ShippingMethodId { get; set; }

        bool? TaxablePaymentsReporting { get; set; }

        DocumentActionNumber DocumentActionIntended { get; set; }

        PurchaseOrderStatus Status { get; }

        IDictionary<string, PropertyObject> Properties { get; }

        IList<IPurchaseOrderLineBase> Lines { get; }

        bool IsForeignPurchase { get; }

        /// <summary>What has been paid to the supplier against the order (PurchaseOrder.AppliedAmount).</summary>
        Money PaidToDate { get; }

        decimal PaidToDateForeign { get; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.Lines
{
    /// <summary>Any line of a purchase order.</summary>
    public interface IPurchaseOrderLineBase : IBusinessObjectLine
    {
        /// <summary>True for a line not saved yet.</summary>
        bool IsNew { get; }

        string Description { get; set; }
    }

    public interface IPurchaseOrderFinancialLine : IPurchaseOrderLineBase, IFinancialLineBase
    {
        Money Amount { get; }

        decimal? AmountForeign { get; set; }

        int? AccountId { get; set; }

        int? JobId { get; set; }
    }

    /// <summary>A service line of an order.</summary>
    public interface IPurchaseOrderLine : IPurchaseOrderFinancialLine
    {
    }

    /// <summary>An item line: units of an item ordered, to be received at a location.</summary>
    public interface IPurchaseOrderItemLine : IPurchaseOrderFinancialLine
    {
        int? ItemId { get; set; }

        int? LocationId { get; set; }

        decimal UnitCount { get; set; }

        decimal PercentDiscount { get; set; }

        Money TotalAmount { get; }

        decimal? TotalAmountForeign { get; set; }

        Money UnitAmount { get; }

        decimal? UnitAmountForeign { get; set; }

        decimal? UnitAmountInclusive { get; set; }

        decimal? UnitAmountInclusiveForeign { get; set; }
    }

    public interface IPurchaseOrderProfessionalLine : IPurchaseOrderFinancialLine
    {
        DateTime? Date { get; set; }
    }

    public interface IPurchaseOrderMiscellaneousLine : IPurchaseOrderFinancialLine
    {
    }

    public interface IPurchaseOrderFreightLine : IPurchaseOrderFinancialLine
    {
    }

    public interface IPurchaseOrderHeaderLine : IPurchaseOrderLineBase
    {
    }

    public interface IPurchaseOrderSubTotalLine : IPurchaseOrderLineBase
    {
    }
}
