using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The documents attached to a transaction (UID).
    /// </summary>
    public class AttachmentsData : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        /// <summary>
        /// The attached documents; UID names the transaction, not an attachment.
        /// </summary>
        public List<AttachmentData> Attachments { get; set; }
    }
}
