using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// What every link to a transaction has: the UID of the record it links to.
    /// </summary>
    public abstract class BaseLink
    {
        /// <summary>
        /// The UID of the linked record, not of the link itself.
        /// </summary>
        public Guid UID { get; set; }
    }
}
