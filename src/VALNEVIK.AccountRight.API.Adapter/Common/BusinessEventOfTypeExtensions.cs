/*
 * Translates business event types between the Huxley enum and the API contract's source
 * transaction type, in both directions. The two switches mirror each other: each named member on
 * one side maps to exactly one counterpart on the other, so such a value converted one way and
 * back comes out unchanged. Any value without a case collapses to None on the Huxley side and to
 * Unknown on the contract side instead of throwing.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using Huxley = VALNEVIK.Huxley.API.Enums;
    using Contract = VALNEVIK.AccountRight.API.Version2.Contracts;
    public static class BusinessEventOfTypeExtensions
    {
        /// <summary>
        /// Sales-side Huxley members carry no prefix while their contract counterparts add Sale_,
        /// so Invoice becomes Sale_Invoice; customer statements, receivables, pick lists, cash
        /// discounts, payables and purchase members keep the same name on both sides.
        /// </summary>
        public static Contract.SourceTransactionType TransactionTypeForBusinessEvent(this Huxley.BusinessEventOfType type)
        {
            switch (type)
            {
                case Huxley.BusinessEventOfType.CustomerStatement:
                    return Contract.SourceTransactionType.CustomerStatement;

                case Huxley.BusinessEventOfType.Invoice:
                    return Contract.SourceTransactionType.Sale_Invoice;

                case Huxley.BusinessEventOfType.Order:
                    return Contract.SourceTransactionType.Sale_Order;

                case Huxley.BusinessEventOfType.CreditNote:
                    return Contract.SourceTransactionType.Sale_CreditNote;

                case Huxley.BusinessEventOfType.Quote:
                    return Contract.SourceTransactionType.Sale_Quote;

                case Huxley.BusinessEventOfType.ProFormaInvoice:
                    return Contract.SourceTransactionType.Sale_ProFormaInvoice;

                case Huxley.BusinessEventOfType.Receivable:
                    return Contract.SourceTransactionType.Receivable;

                case Huxley.BusinessEventOfType.PickList:
                    return Contract.SourceTransactionType.PickList;

                case Huxley.BusinessEventOfType.CashDiscount:
                    return Contract.SourceTransactionType.CashDiscount;

                case Huxley.BusinessEventOfType.Purchase_Bill:
                    return Contract.SourceTransactionType.Purchase_Bill;

                case Huxley.BusinessEventOfType.Purchase_Order:
                    return Contract.SourceTransactionType.Purchase_Order;

                case Huxley.BusinessEventOfType.Purchase_DebitNote:
                    return Contract.SourceTransactionType.Purchase_DebitNote;

                case Huxley.BusinessEventOfType.Payable:
                    return Contract.SourceTransactionType.Payable;

                // None and every value not listed above fall through to Unknown, so a caller
                // cannot tell an unmapped member from a real None.
                case Huxley.BusinessEventOfType.None:
                default:
                    return Contract.SourceTransactionType.Unknown;
            }
        }

        /// <summary>
        /// Inverse of TransactionTypeForBusinessEvent; a member given a case in only one of the two
        /// methods will not round-trip and comes back as None or Unknown.
        /// </summary>
        public static Huxley.BusinessEventOfType BusinessEventForTransactionType(this Contract.SourceTransactionType type)
        {
            switch (type)
            {
                case Contract.SourceTransactionType.CustomerStatement:
                    return Huxley.BusinessEventOfType.CustomerStatement;

                case Contract.SourceTransactionType.Sale_Invoice:
                    return Huxley.BusinessEventOfType.Invoice;

                case Contract.SourceTransactionType.Sale_Order:
                    return Huxley.BusinessEventOfType.Order;

                case Contract.SourceTransactionType.Sale_CreditNote:
                    return Huxley.BusinessEventOfType.CreditNote;

                case Contract.SourceTransactionType.Sale_Quote:
                    return Huxley.BusinessEventOfType.Quote;

                case Contract.SourceTransactionType.Sale_ProFormaInvoice:
                    return Huxley.BusinessEventOfType.ProFormaInvoice;

                case Contract.SourceTransactionType.Receivable:
                    return Huxley.BusinessEventOfType.Receivable;

                case Contract.SourceTransactionType.PickList:
                    return Huxley.BusinessEventOfType.PickList;

                case Contract.SourceTransactionType.CashDiscount:
                    return Huxley.BusinessEventOfType.CashDiscount;

                case Contract.SourceTransactionType.Purchase_Bill:
                    return Huxley.BusinessEventOfType.Purchase_Bill;

                case Contract.SourceTransactionType.Purchase_Order:
                    return Huxley.BusinessEventOfType.Purchase_Order;

                case Contract.SourceTransactionType.Purchase_DebitNote:
                    return Huxley.BusinessEventOfType.Purchase_DebitNote;

                case Contract.SourceTransactionType.Payable:
                    return Huxley.BusinessEventOfType.Payable;

                // Unknown and every unlisted contract value become None, matching the catch-all in
                // the forward mapping.
                case Contract.SourceTransactionType.Unknown:
                default:
                    return Huxley.BusinessEventOfType.None;
            }
        }
    }
}
