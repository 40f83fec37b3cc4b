using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a purchase (a bill or a debit note, or a purchase order): its number, kind and layout (a BillLayoutType).
    /// </summary>
    public class PurchaseLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }

        public PurchaseType Type { get; set; }

        public int LayoutType { get; set; }
    }
}
