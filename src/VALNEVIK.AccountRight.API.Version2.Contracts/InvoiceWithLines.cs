using System.Collections.Generic;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// An invoice with the lines of its layout; TLine is the layout's line.
    /// </summary>
    public abstract class InvoiceWithLines<TLine> : Invoice
        where TLine : InvoiceLine
    {
        public IList<TLine> Lines { get; set; }
    }
}
