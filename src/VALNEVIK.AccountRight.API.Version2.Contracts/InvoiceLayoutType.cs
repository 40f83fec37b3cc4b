namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a sale, carried as the company file's layout code; Matrix is the miscellaneous layout, ServiceForeign and ProfessionalForeign the layouts an invoice in a foreign currency can have (service and item).
    /// </summary>
    public enum InvoiceLayoutType
    {
        Service = 1,
        Itemised = 2,
        Professional = 3,
        TimeBilling = 4,
        Miscellaneous = 5,
        PreConversion = 6,
        EmailInvoice = 7,
        ProductTimesheet = 8,
        ExpenseTimesheet = 9,
        ServiceInvoice = Service,
        ItemInvoice = Itemised,
        Item = Itemised,
        MiscellaneousInvoice = Miscellaneous,
        Matrix = Miscellaneous,
        ServiceForeign = Service,
        ProfessionalForeign = Itemised
    }
}
