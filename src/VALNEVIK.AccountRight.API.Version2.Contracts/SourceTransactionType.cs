/*
 * Values are implicit by position, running from Unknown as 0 to TransferMoney as 27. Inserting or
 * reordering members shifts every later number.
 */
namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The kind of transaction a journal line or statement line comes from.
    /// </summary>
    public enum SourceTransactionType
    {
        Unknown,
        CustomerStatement,
        Sale_Invoice,
        Sale_Order,
        Sale_CreditNote,
        Sale_Quote,
        Sale_ProFormaInvoice,
        Receivable,
        PickList,
        CashDiscount,
        Purchase_Bill,
        Purchase_Order,
        Purchase_DebitNote,
        Payable,
        /// <summary>
        /// Undefined (14) is a different member from Unknown (0), so a check against one does not
        /// match the other.
        /// </summary>
        Undefined,
        Sale,
        Purchase,
        CustomerPayment,
        CustomerRefund,
        SupplierPayment,
        SupplierRefund,
        CreditSettlement,
        GeneralJournal,
        InventoryAdjustment,
        InventoryTransfer,
        ReceiveMoney,
        SpendMoney,
        TransferMoney
    }
}
