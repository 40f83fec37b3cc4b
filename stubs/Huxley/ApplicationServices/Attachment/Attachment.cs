// Stand-in for Huxley's attachment (document) service: files attached to business objects, found by a relationship
// (a key and value, such as "SpendMoneyUID" and a spend money's UID). See AttachmentService.cs for the rows.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Attachment
{
    /// <summary>The views of a document a URI is asked for.</summary>
    public enum UriType
    {
        Thumbnail,
        Preview,
        File
    }

    /// <summary>A document as uploaded.</summary>
    public class UploadDocumentResult : IAttachmentUploadInfo
    {
        public string DocumentId { get; set; }

        public string OriginalFileName { get; set; }
    }

    /// <summary>A document attached to a business object.</summary>
    public class AttachedDocument
    {
        public string DocumentId { get; set; }

        public string FileName { get; set; }

        public string ContentType { get; set; }
    }

    /// <summary>The documents of a relationship; Documents is null when there are none.</summary>
    public class DocumentsResult
    {
        public IList<AttachedDocument> Documents { get; set; }
    }

    public interface IAttachmentService
    {
        /// <summary>Attaches the file (its content in base64) by the relationship; the new document's id.</summary>
        UploadDocumentResult UploadDocument(string fileName, string contentType, string base64Content, AttachmentRelationship relationship);

        void DeleteDocument(string documentId);

        DocumentsResult Documents(AttachmentRelationship relationship);

        /// <summary>The URI of a view (a UriType name) of the document.</summary>
        string GetUri(string documentId, string uriType);
    }
}

namespace VALNEVIK.Huxley.API.Entities
{
    /// <summary>A document as uploaded: its id and file name.</summary>
    public interface IAttachmentUploadInfo
    {
        string DocumentId { get; }

        string OriginalFileName { get; }
    }

    /// <summary>What a document is attached to: a key (such as "SpendMoneyUID") and its value.</summary>
    public class AttachmentRelationship
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
