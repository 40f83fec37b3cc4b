using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a purchase (a bill or a debit note).
    /// </summary>
    public class PurchaseLink
    {
        public Guid UID { get; set; }
    }
}
