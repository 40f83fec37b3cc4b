using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a credit settlement.
    /// </summary>
    public class CreditSettlementLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
