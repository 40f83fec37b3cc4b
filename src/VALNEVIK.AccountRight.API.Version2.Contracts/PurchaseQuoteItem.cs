using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the item layout.
    /// </summary>
    public class PurchaseQuoteItem : IEntityUid
    {
        public Guid UID { get; set; }
    }
}
