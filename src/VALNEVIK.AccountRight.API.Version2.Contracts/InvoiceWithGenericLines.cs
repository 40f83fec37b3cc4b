namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An invoice of any layout with its lines as generic lines and the company that issues it, as a document of the sale reads it.
    /// </summary>
    public class InvoiceWithGenericLines<TLine> : InvoiceWithLines<TLine>
        where TLine : InvoiceLineGeneric
    {
        public CompanyMeta Company { get; set; }
    }
}
