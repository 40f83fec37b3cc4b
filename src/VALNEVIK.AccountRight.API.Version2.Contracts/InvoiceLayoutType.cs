namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The layout of a sale, carried as the company file's layout code.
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
        ServiceInvoice = Service,
        ItemInvoice = Itemised
    }
}
