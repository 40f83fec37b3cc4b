using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a sale order.
    /// </summary>
    public class SaleOrderLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
