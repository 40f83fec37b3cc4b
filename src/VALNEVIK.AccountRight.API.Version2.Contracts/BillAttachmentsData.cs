using System;
using System.Collections.Generic;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// The attachments of a bill (UID is the bill's); a save uploads Attachments and Attachment.
    /// </summary>
    public class BillAttachmentsData : BaseEntity2, IEntityUid
    {
        public Guid UID { get; set; }

        public List<BillAttachmentData> Attachments { get; set; }

        /// <summary>
        /// A save uploads this single attachment as well as the Attachments list.
        /// </summary>
        public BillAttachmentData Attachment { get; set; }
    }
}
