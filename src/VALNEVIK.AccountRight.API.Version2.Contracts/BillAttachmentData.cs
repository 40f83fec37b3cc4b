using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A file attached to a bill: its content when uploaded, its links when read.
    /// </summary>
    public class BillAttachmentData
    {
        public Guid UID { get; set; }

        public string OriginalFileName { get; set; }

        /// <summary>
        /// Filled on upload; FileUri and ThumbnailUri are what a read returns.
        /// </summary>
        public string FileBase64Content { get; set; }

        public string FileUri { get; set; }

        public string ThumbnailUri { get; set; }
    }
}
