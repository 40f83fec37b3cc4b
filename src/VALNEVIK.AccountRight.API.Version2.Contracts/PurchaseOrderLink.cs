using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a purchase order.
    /// </summary>
    public class PurchaseOrderLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
