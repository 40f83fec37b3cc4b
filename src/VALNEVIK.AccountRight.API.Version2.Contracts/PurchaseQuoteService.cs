using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the service layout.
    /// </summary>
    public class PurchaseQuoteService : IEntityUid
    {
        public Guid UID { get; set; }
    }
}
