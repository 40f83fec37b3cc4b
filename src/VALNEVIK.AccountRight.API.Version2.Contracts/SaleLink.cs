using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a sale (an invoice, order or quote).
    /// </summary>
    public class SaleLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
