using System;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A contact's photo: the image bytes of the card, and the kind of contact the card is.
    /// </summary>
    public class ContactPhoto : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public long RowVersion { get; set; }

        public ContactType Type { get; set; }

        public byte[] Data { get; set; }
    }
}
