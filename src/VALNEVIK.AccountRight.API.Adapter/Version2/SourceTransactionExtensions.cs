/*
 * Converts a business event type into the matching source transaction type through one extension
 * method. Thirteen event types map one to one, several under different names, such as Invoice to
 * Sale, Spend to SpendMoney and CustomerCredit to CreditSettlement. Any other value, including an
 * integer cast to the enum, falls through to Undefined rather than throwing.
 */
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public static class SourceTransactionExtensions
    {
        /// <summary>
        /// Extension on BusinessEventOfType, so callers write
        /// type.TransactionTypeForBusinessEvent(); for example, BusinessEventOfType.Refund returns
        /// CustomerRefund and ReceivePayment returns CustomerPayment.
        /// </summary>
        public static SourceTransactionType TransactionTypeForBusinessEvent(this BusinessEventOfType type)
        {
            switch (type)
            {
                case BusinessEventOfType.Invoice:
                    return SourceTransactionType.Sale;
                case BusinessEventOfType.Bill:
                    return SourceTransactionType.Purchase;
                case BusinessEventOfType.ReceivePayment:
                    return SourceTransactionType.CustomerPayment;
                case BusinessEventOfType.Spend:
                    return SourceTransactionType.SpendMoney;
                case BusinessEventOfType.Receipt:
                    return SourceTransactionType.ReceiveMoney;
                case BusinessEventOfType.PaySupplier:
                    return SourceTransactionType.SupplierPayment;
                case BusinessEventOfType.GeneralJournal:
                    return SourceTransactionType.GeneralJournal;
                case BusinessEventOfType.InventoryAdjustment:
                    return SourceTransactionType.InventoryAdjustment;
                case BusinessEventOfType.InventoryTransfer:
                    return SourceTransactionType.InventoryTransfer;
                case BusinessEventOfType.Refund:
                    return SourceTransactionType.CustomerRefund;
                case BusinessEventOfType.SupplierRefund:
                    return SourceTransactionType.SupplierRefund;
                case BusinessEventOfType.CustomerCredit:
                    return SourceTransactionType.CreditSettlement;
                case BusinessEventOfType.TransferMoney:
                    return SourceTransactionType.TransferMoney;
                // Unlisted event types yield Undefined instead of an exception, so callers that
                // need a real transaction type have to check for Undefined themselves.
                default:
                    return SourceTransactionType.Undefined;
            }
        }
    }
}
