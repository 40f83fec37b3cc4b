using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A link to a receive money transaction.
    /// </summary>
    public class ReceiveMoneyTxnLink
    {
        public Guid UID { get; set; }

        public string Number { get; set; }
    }
}
