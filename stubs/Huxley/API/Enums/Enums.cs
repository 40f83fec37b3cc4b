// Stand-in for Huxley's enumerations in VALNEVIK.Huxley.API.Enums: card types (Card.CardType), UI access flags, and the
// type and status numbers the company file's rows hold (the stand-in's own numbering; 0 is "none" where callers test it).
using System;

namespace VALNEVIK.Huxley.API.Enums
{
    /// <summary>The kind of a card, as stored in Card.CardType.</summary>
    public enum CardType
    {
        Customer = 15,
        Supplier = 16,
        Employee = 17,
        Personal = 18
    }

    [Flags]
    public enum UIAccessFlag
    {
        None = 0
    }

    /// <summary>The type of a line of a sale or purchase (BusinessEventLine.Type).</summary>
    public enum BusinessEventLineTypes
    {
        BasicSale = 1,
        ProfessionalService = 2,
        SaleAssistantTime = 3,
        Miscellaneous = 4,
        PaymentWriteOff = 5,
        Header = 6,
        Subtotal = 7,
        Footer = 8,
        Description = 9,
        Attachment = 10,

        // The lines of a supplier payment: paying a bill, or a purchase order.
        BillLine = 41,
        PurchaseOrderItem = 42
    }

    /// <summary>The type of a line of a purchase order (PurchaseOrderLine.Type).</summary>
    public enum PurchaseOrderLineTypes
    {
        Basic = 1,
        RateBasedService = 2,
        PurchaseAssistanceTimeExpense = 3,
        Quote = 4,
        FobDelivered = 5,
        Group = 6,
        KitItem = 7,
        Header = 8,
        Subtotal = 9,
        Footer = 10,

        // Lines the query helpers tell apart from the order's own lines: the freight line, and the posting lines of an
        // account or an item (which the stand-in does not write).
        Freight = 11,
        Account = 12,
        Item = 13
    }

    /// <summary>The type of a line of a sale quote (SaleQuoteLine.Type): the sale service writes an item, service or time
    /// billing line as Basic, a professional line as RateBasedService, a miscellaneous one as SaleAssistanceTimeExpense.</summary>
    public enum SaleQuoteLineTypes
    {
        Basic = 1,
        RateBasedService = 2,
        SaleAssistanceTimeExpense = 3,
        BasicFob = 4,
        BasicCustomerSpecific = 5,
        Group = 6,
        KitItem = 7,
        /// <summary>A service line marked as such; the stand-in writes service lines as Basic lines without an item.</summary>
        ServiceLine = 12,
        GroupHeader = 8,
        GroupSubtotal = 9,
        Freight = 11
    }

    /// <summary>The type of a line of a sale order (SaleOrderLine.Type), written as a quote's (SaleQuoteLineTypes).</summary>
    public enum SaleOrderLineTypes
    {
        Basic = 1,
        RateBasedService = 2,
        SaleAssistanceTimeExpense = 3,
        BasicFob = 4,
        BasicCustomerSpecific = 5,
        Group = 6,
        KitItem = 7,
        Header = 8,
        SubTotal = 9,
        Total = 10,
        Freight = 11
    }

    /// <summary>The layout of an order or quote form (its Layout property); None when it has none. Automatic and Sale are
    /// the service layout, Item the item layout.</summary>
    public enum LayoutType
    {
        None = 0,
        Undefined = None,
        Service = 1,
        Automatic = Service,
        Sale = Service,
        Itemised = 2,
        Item = Itemised,


        /// <summary>The layout an order of plain amounts is read as when it has none of its own.</summary>
        Items = Service,

        /// <summary>The layout an order of products is read as when it has none of its own.</summary>
        Product = Itemised,

        /// <summary>The layout an order is read as when neither it nor its lines say: services or items.</summary>
        InvoicedServicesOrItems = Service,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5
    }

    /// <summary>
    /// What the security audit recorded for a journal transaction (JournalTransaction.AuditOperationType). Insert is
    /// Inserted; Update is the update recorded when a reversal entry is first made (read back as an insert); InsertReversal
    /// and Reversal are reversal entries.
    /// </summary>
    public enum SecurityAuditJournalTransactionOperationType
    {
        Inserted = 1,
        Insert = Inserted,
        Updated = 2,
        Deleted = 3,
        Imported = 4,
        NoDataTransferred = 5,
        AttachmentInserted = 6,
        Update = 7,
        InsertReversal = 8,
        Reversal = 9
    }

    /// <summary>Screens that make events (recorded as an event's CreatedByScreen property).</summary>
    public enum Screen
    {
        AccountsRecievableInvoice = 5
    }

    /// <summary>Kinds of screen that make events (recorded as an event's CreatedByScreen property).</summary>
    public enum ScreenType
    {
        APIReceiveSalesPayment = 24
    }

    /// <summary>The kind of document an e-mail's content is for (CustomEmailContent.EmailType).</summary>
    public enum EmailType
    {
        Invoice = 1,
        SaleQuote = 2
    }

    /// <summary>What is to be done with a document (a sale or purchase form); 0: nothing.</summary>
    public enum DocumentAction
    {
        DontCreateInvoiceDocuments = 0,
        Print = 1,
        Email = 2,
        PrintMark = 3,
        EmailMark = 4,
        Create = Print
    }

    /// <summary>The timesheet preference (CompanyPreference.UseTimesheetsAction): timesheets for time billing and payroll (0) or payroll only (1).</summary>
    public enum PreferencesUseTimesheetsAction
    {
        NoCheck = 0,
        CheckTimesheet = 1,
        // As the timesheet extensions name them.
        DoNotUse = NoCheck,
        UseForPayrollOnly = CheckTimesheet
    }

    /// <summary>The category tracking preference (CompanyPreference.RequireCategory); 0: a category is optional.</summary>
    public enum PreferencesUseCategoryTrackingAction
    {
        AllTransactionsMustHaveACategory = 1
    }

    /// <summary>The number of a system role (Role.SystemRoleEnum).</summary>
    public enum SystemRoleId
    {
        Administrator = 1
    }

    /// <summary>The kind of a business event (BusinessEvent.Type); the numbers the adapter's queries use (spend money 4,
    /// receive money 5, sale 6, transfer money 20), the general journal's 2 (as the Version 1 queries read it), the rest the stand-in's own.</summary>
    public enum BusinessEventOfType
    {
        None = 0,
        GeneralJournal = 2,
        ReceivePayment = 3,
        Spend = 4,
        Receipt = 5,
        Invoice = 6,
        CustomerRefund = 8,
        CustomerStatement = 9,
        Order = 10,
        CreditNote = 11,
        Quote = 12,
        ProFormaInvoice = 13,
        Receivable = 14,
        PickList = 15,
        CashDiscount = 16,
        // Declared in this order so that the name of 7 (the purchase order reverse info shows it) stays Bill.
        Bill = 7,
        Purchase_Bill = Bill,
        Refund = CustomerRefund,
        PaySupplier = 17,
        Purchase_Order = 18,
        Purchase_DebitNote = 19,
        Payable = 25,
        SupplierRefund = 21,
        CustomerCredit = 22,
        InventoryAdjustment = 23,
        InventoryTransfer = 24,
        TransferMoney = 20,
        CreditSettlement = CustomerCredit,
        CreditRefund = CustomerRefund,
        SupplierPayment = PaySupplier,
        DebitSettlement = 27,
        DebitRefund = SupplierRefund
    }
}
