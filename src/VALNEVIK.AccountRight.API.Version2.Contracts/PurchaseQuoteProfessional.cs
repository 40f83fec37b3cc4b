using System;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A purchase quote of the professional layout.
    /// </summary>
    public class PurchaseQuoteProfessional : IEntityUid
    {
        public Guid UID { get; set; }
    }
}
