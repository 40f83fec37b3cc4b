// Stand-in for Huxley's transfer events: a cash payment (spend money) and a cash receipt (receive money), and their lines.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>Money moved through an account: paid from it (a cash payment) or received into it (a cash receipt).</summary>
    public interface IBaseTransferEvent : IAggregateRoot, IForeignCurrencyDetails
    {
        /// <summary>True until the event is saved.</summary>
        bool IsNew { get; }

        Guid? UID { get; }

        /// <summary>The payment (cheque) or receipt number; a blank one gets the account's next number.</summary>
        string EventId { get; set; }

        DateTime DateOccurred { get; set; }

        string Memo { get; set; }

        /// <summary>Named values of the event (EventPropertyKeys).</summary>
        IDictionary<string, PropertyObject> Properties { get; }

        /// <summary>Record id of the account paid from or received into.</summary>
        int? AccountId { get; set; }

        /// <summary>Category record id; null for none.</summary>
        int? CategoryId { get; set; }

        /// <summary>Card record id of the payee or payer; null for none.</summary>
        int? CardId { get; set; }

        /// <summary>The total of the lines, tax included (what is paid or received).</summary>
        Money Amount { get; }

        /// <summary>The tax of the lines.</summary>
        Money EffectiveTaxAmount { get; }
    }

    /// <summary>Money paid from an account (spend money); its lines are the accounts the money goes to.</summary>
    public interface ICashPaymentEvent : IBaseTransferEvent
    {
        bool ChequeAlreadyPrinted { get; set; }

        DocumentAction DocumentActionIntended { get; set; }

        /// <summary>The payee's address as printed.</summary>
        string Address { get; set; }

        /// <summary>Statement text (particulars), code and reference of an electronic payment.</summary>
        string Text01 { get; set; }

        string Text02 { get; set; }

        string Text03 { get; set; }

        TransactionSourceOption? CashPaymentEventSource { get; set; }

        IList<ICashPaymentEventLine> Lines { get; }
    }

    /// <summary>Money received into an account (receive money); its lines are the accounts the money comes from.</summary>
    public interface ICashReceiptEvent : IBaseTransferEvent
    {
        TransactionSourceOption? CashReceiptEventSource { get; set; }

        /// <summary>How the money was received: the payment method; null for none.</summary>
        PaymentDetailsVO PaymentBankingDetails { get; set; }

        /// <summary>True when the company file accounts on an accrual basis (its preferences' AccrualSwitchedOn; true when unset).</summary>
        bool AccrualSwitchedOn { get; }

        IList<ICashReceiptEventLine> Lines { get; }
    }

    /// <summary>A line of a transfer event: an account, its tax exclusive amount and its tax.</summary>
    public interface ITransferEventLine : IBusinessObjectLine
    {
        /// <summary>The tax exclusive amount.</summary>
        Money Amount { get; }

        string Description { get; set; }

        /// <summary>Account record id.</summary>
        int? AccountId { get; set; }

        /// <summary>Job record id; null for none.</summary>
        int? JobId { get; set; }

        decimal? UnitCount { get; set; }

        /// <summary>The tax of the line; null for a line without a tax code.</summary>
        ITaxTransaction TaxTransaction { get; }
    }

    public interface ICashPaymentEventLine : ITransferEventLine
    {
    }

    public interface ICashReceiptEventLine : ITransferEventLine
    {
    }
}
