using System;

namespace VALNEVIK.AccountRight.API.Version2.Contracts
{
    /// <summary>
    /// A document attached to a transaction: its file name and, on upload, its content in base 64; on read, where its file and thumbnail are.
    /// </summary>
    public class AttachmentData
    {
        public Guid UID { get; set; }

        public string OriginalFileName { get; set; }

        public string FileBase64Content { get; set; }

        public string FileUri { get; set; }

        public string ThumbnailUri { get; set; }
    }
}
