// Stand-in for Huxley's sale event (an invoice) business object and the e-invoice events recorded against it.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.Entities;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>
    /// A sale (an invoice to a customer): a BusinessEvent row of type 6 with its lines. Amounts of a foreign currency
    /// sale (ForeignCurrencyId set) are in the local currency, the foreign ones in the ...Foreign members.
    /// </summary>
    public interface ISaleEvent : IAggregateRoot, IBusinessDocument, IForeignCurrencyDetails
    {
        /// <summary>True until the sale is saved.</summary>
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The invoice number; a blank one gets the next free number when saved.</summary>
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

        /// <summary>The sale's own credit terms.</summary>
        ICreditTerms CreditTerms { get; }

        /// <summary>Category record id; null for none.</summary>
        int? CategoryId { get; set; }

        /// <summary>Card record id of the employee who made the sale; null for none.</summary>
        int? SalesPersonId { get; set; }

        /// <summary>ReferralSource record id; null for none.</summary>
        int? ReferralSourceId { get; set; }

        /// <summary>ShippingMethod record id; null for none.</summary>
        int? ShippingMethodId { get; set; }

        /// <summary>Record id of the receivables account the sale is owed in (the linked trade debtors account).</summary>
        int? AccountId { get; set; }

        /// <summary>What is to be done with the sale's document.</summary>
        DocumentActionNumber DocumentActionIntended { get; set; }

        /// <summary>How the customer can pay the sale online (an OnlineOption number); null for not set.</summary>
        int? OnlinePaymentMethod { get; set; }

        /// <summary>Whether an online payment of the sale can carry a surcharge (the CanApplySurcharge property).</summary>
        bool CanApplySurcharge { get; set; }

        /// <summary>Whether the sale can be paid by BPAY (the CanApplyBPay property).</summary>
        bool CanApplyBPay { get; set; }

        /// <summary>Named values of the sale (EventPropertyKeys), such as IsTaxInclusiveOnScreen and Layout.</summary>
        IDictionary<string, PropertyObject> Properties { get; }

        /// <summary>The lines in order, the freight line included.</summary>
        IList<ISaleEventLineBase> Lines { get; }

        /// <summary>The instalments the sale is to be paid in.</summary>
        IList<InvoicePaymentSchedule> PaymentSchedules { get; }

        /// <summary>True for a sale in a foreign currency.</summary>
        bool IsForeignSale { get; }

        /// <summary>The total of the lines, tax included.</summary>
        Money Amount { get; }

        /// <summary>What has been paid of the sale (BusinessEvent.AppliedAmount).</summary>
        Money PaidToDate { get; }

        /// <summary>What has been paid of a foreign currency sale, in its currency (AppliedAmountForeign).</summary>
        decimal PaidToDateForeign { get; }
    }

    /// <summary>A sale that records the e-invoice events of its delivery.</summary>
    public interface ISupportEInvoiceEvents
    {
        IList<IEInvoiceEvent> EInvoiceEvents { get; }

        void AddEInvoiceEvent(IEInvoiceEvent eInvoiceEvent);
    }

    /// <summary>A status report of an e-invoice, as its e-invoicing provider sent it.</summary>
    public interface IEInvoiceEvent
    {
        DateTime DateOccurred { get; set; }

        /// <summary>The developer key of the provider's application.</summary>
        string APPDevKey { get; set; }

        string StatusCode { get; set; }

        string ResponseCode { get; set; }

        string ResponseReason { get; set; }
    }

    public class EInvoiceEvent : IEInvoiceEvent
    {
        public DateTime DateOccurred { get; set; }

        public string APPDevKey { get; set; }

        public string StatusCode { get; set; }

        public string ResponseCode { get; set; }

        public string ResponseReason { get; set; }
    }
}
