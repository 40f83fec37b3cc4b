using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to the spend money transaction that records merchant fees.
    /// </summary>
    public class MerchantFeesLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
