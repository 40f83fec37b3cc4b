// Stand-in for Huxley's attachment (document) service. Rows written per document:
//   Attachment {RecordId, DocumentId (a GUID, as text), FileName, ContentType, Content (base64), RelationshipKey,
//               RelationshipValue, DateUploaded}
// A document's URI is the company file's URI with the fragment "attachments/<document id>/<view>" (thumbnail or preview).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using ValidationCodes = VALNEVIK.Huxley.API.Core.Validation.ValidationCodes;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.Utilities.Extensions;

namespace VALNEVIK.Huxley.BusinessLayer.Services
{
    internal sealed class AttachmentService : IAttachmentService
    {
        private const string EntityName = "Attachment";

        private readonly CompanyFile _companyFile;

        public AttachmentService(CompanyFile companyFile)
        {
            _companyFile = companyFile ?? throw new ArgumentNullException(nameof(companyFile));
        }

        public UploadDocumentResult UploadDocument(string fileName, string contentType, string base64Content, AttachmentRelationship relationship)
        {
            var errors = new ValidationErrors(relationship);
            errors.Required(fileName, nameof(AttachedDocument.FileName));
            errors.Required(relationship?.Key, nameof(AttachmentRelationship.Key));
            errors.Required(relationship?.Value, nameof(AttachmentRelationship.Value));
            if (string.IsNullOrEmpty(base64Content))
                errors.Add(ValidationCodes.ValueRequired, "Content", "The document has no content.");
            else if (!IsBase64(base64Content))
                errors.Add(ValidationCodes.ValueOutOfRange, "Content", "The document's content is not base64.");
            errors.ThrowIfAny();

            lock (_companyFile.Store.SyncRoot)
            {
                var documentId = Guid.NewGuid().ToString();
                var row = Rows.New(_companyFile.Store, EntityName, false);
                row.Set("DocumentId", documentId);
                row.Set("FileName", fileName.Trim());
                row.Set("ContentType", contentType);
                row.Set("Content", base64Content);
                row.Set("RelationshipKey", relationship.Key);
                row.Set("RelationshipValue", relationship.Value);
                row.Set("DateUploaded", DateTime.Now);
                _companyFile.Store.Save();
                return new UploadDocumentResult { DocumentId = documentId, OriginalFileName = fileName.Trim() };
            }
        }

        public void DeleteDocument(string documentId)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var row = Find(documentId)
                    ?? throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no document {documentId}.");
                _companyFile.Store.Delete(EntityName, row);
                _companyFile.Store.Save();
            }
        }

        public DocumentsResult Documents(AttachmentRelationship relationship)
        {
            lock (_companyFile.Store.SyncRoot)
            {
                var documents = _companyFile.Store.Rows(EntityName)
                    .Where(r => string.Equals(r.GetString("RelationshipKey"), relationship?.Key, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(r.GetString("RelationshipValue"), relationship?.Value, StringComparison.OrdinalIgnoreCase))
                    .Select(r => new AttachedDocument { DocumentId = r.GetString("DocumentId"), FileName = r.GetString("FileName"), ContentType = r.GetString("ContentType") })
                    .ToList();
                return new DocumentsResult { Documents = documents.Count == 0 ? null : documents };
            }
        }

        public string GetUri(string documentId, string uriType)
        {
            if (!Enum.TryParse(uriType, true, out UriType view))
                throw new ArgumentOutOfRangeException(nameof(uriType), uriType, "There is no such view of a document.");
            lock (_companyFile.Store.SyncRoot)
            {
                if (Find(documentId) == null)
                    throw new HuxleyDataException(ExceptionCode.huxleyError_RecordNotFound, $"There is no document {documentId}.");
                return new UriBuilder(new Uri(_companyFile.Store.FilePath)) { Fragment = $"attachments/{documentId}/{view.ToString().ToLowerInvariant()}" }.Uri.ToString();
            }
        }

        private JObject Find(string documentId)
            => _companyFile.Store.Rows(EntityName).FirstOrDefault(r => string.Equals(r.GetString("DocumentId"), documentId, StringComparison.OrdinalIgnoreCase));

        private static bool IsBase64(string content)
        {
            try
            {
                Convert.FromBase64String(content);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
