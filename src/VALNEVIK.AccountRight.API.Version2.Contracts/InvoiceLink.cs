using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to an invoice (a sale).
    /// </summary>
    public class InvoiceLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
