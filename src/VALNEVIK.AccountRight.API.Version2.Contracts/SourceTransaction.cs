using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The transaction a journal line or statement line comes from.
    /// </summary>
    public class SourceTransaction
    {
        public Guid UID { get; set; }

        public SourceTransactionType TransactionType { get; set; }
    }
}
