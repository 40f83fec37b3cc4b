// Stand-in for Huxley's sale order and sale quote business objects (SaleOrder and SaleQuote rows with their lines): the
// same fields as a sale event (an invoice), without its posting; a quote has a status of its own, an order the status
// an invoice made from it sets.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A document of the company file (an order, a quote, a transfer of money): its UID, number, date, memo and category.</summary>
    public interface IBusinessDocument : IBusinessObject
    {
        Guid? UID { get; }

        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        int? CategoryId { get; set; }
    }

    /// <summary>What a sale order and a sale quote share: the fields of a sale, its terms, properties and currency.</summary>
    public interface ISaleDocument : IAggregateRoot, IBusinessDocument, IForeignCurrencyDetails
    {
        /// <summary>True until the document is saved.</summary>
        bool IsNew { get; }

        /// <summary>The UID; one set on a new document is the one it is saved with.</summary>
        new Guid? UID { get; set; }

        /// <summary>The number; a blank one gets the next free number when saved.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        /// <summary>Card record id of the customer.</summary>
        int? CardId { get; set; }

        /// <summary>The customer's purchase order number.</summary>
        string ReferenceForCard { get; set; }

        /// <summary>The ship to address.</summary>
        string Address { get; set; }

        string Comment { get; set; }

        DateTime? PromisedDate { get; set; }

        /// <summary>The journal memo.</summary>
        string Memo { get; set; }

        ICreditTerms CreditTerms { get; }

        int? CategoryId { get; set; }

        /// <summary>Card record id of the employee who made the sale; null for none.</summary>
        int? SalesPersonId { get; set; }

        int? ReferralSourceId { get; set; }

        int? ShippingMethodId { get; set; }

        DocumentActionNumber DocumentActionIntended { get; set; }

        /// <summary>Named values (EventPropertyKeys), such as IsTaxInclusiveOnScreen and Layout.</summary>
        IDictionary<string, PropertyObject> Properties { get; }

        bool IsForeignSale { get; }
    }

    /// <summary>A sale order: a SaleOrder row with its SaleOrderLine rows.</summary>
    public interface ISaleOrder : ISaleDocument
    {
        SaleOrderStatus Status { get; }

        /// <summary>The lines in order, the freight line included.</summary>
        IList<ISaleOrderLineBase> Lines { get; }

        /// <summary>What has been paid of the order (deposits; SaleOrder.AppliedAmount).</summary>
        Money PaidToDate { get; }

        decimal PaidToDateForeign { get; }
    }

    /// <summary>The status of a sale order (SaleOrder.Status); an order an invoice has been made from is PairedOrderCompleted.</summary>
    public enum SaleOrderStatus
    {
        Open = 1,
        Closed = 2,
        PairedOrderCompleted = 3,
        ConvertedToInvoice = PairedOrderCompleted,
        ClosedManually = 4
    }

    /// <summary>The voucher fields of a sale quote that the adapter sets through their own face.</summary>
    public interface ISaleQuoteVoucher
    {
        int? ReferralSourceId { get; set; }

        SaleQuoteStatus Status { get; set; }
    }

    /// <summary>A sale quote: a SaleQuote row with its SaleQuoteLine rows.</summary>
    public interface ISaleQuote : ISaleDocument, ISaleQuoteVoucher
    {
        new int? ReferralSourceId { get; set; }

        /// <summary>The lines in order, the freight line included.</summary>
        IList<ISaleQuoteLineBase> Lines { get; }
    }

    /// <summary>The status of a sale quote (SaleQuote.Status).</summary>
    public enum SaleQuoteStatus
    {
        Open = 0,
        Accepted = 1,
        Declined = 2,
        Expired = 3
    }
}
