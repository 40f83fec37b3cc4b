/*
 * Uploads, lists and deletes file attachments linked to a bill through an attachment service,
 * tagging each document with the relationship "BillUID" set to the bill's UID. SaveByUid first
 * validates every attachment and only then uploads any, returning the new document ids. The query
 * helper keeps the id given to GetSelectedItemPredicate in _keyUID, and GetApiEntities later reads
 * it, so the predicate call has to come first. GetApiEntities reads documents from the attachment
 * service, and the helper's other LLBLGen hooks return null or empty values.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Common;
    using Core.Base;
    using Core.Domain;
    using Core.Interfaces.DTOs;
    using Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.Accounting;
    using VALNEVIK.AccountRight.API.Adapter.Version2.BillAttachment;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using BusinessEventEntity = VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.BusinessEventEntity;

    public partial class BillAttachmentRepository : AccountRightRepository4<IPurchaseEvent, IRepositoryCommandHelper4<IPurchaseEvent, BillAttachmentsData, IIntPurchaseEventService>, IIntPurchaseEventService, BusinessEventEntity, BillAttachmentsData>
    {
        /// <summary>
        /// Used for uploads here and handed to the query helper by the public constructor, so
        /// writes and reads use the same relationship key.
        /// </summary>
        private const string RelationshipKey = "BillUID";
        /// <summary>
        /// Compared with the lower-cased extension of OriginalFileName, and FileContentType has a
        /// case for each entry.
        /// </summary>
        private static readonly string[] SupportedFileTypes = { ".pdf", ".tiff", ".jpg", ".jpeg", ".x-ms-png", ".png" };
        private IApiRequestContext _apiRequestContext;

        public BillAttachmentRepository(IApiRequestLogWriter requestLogWriter)
            : this(new BillAttachmentRepositoryQueryHelper(requestLogWriter, RelationshipKey), new BillAttachmentRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        internal BillAttachmentRepository(IRepositoryQueryHelper2<BusinessEventEntity, BillAttachmentsData> queryHelper, IRepositoryCommandHelper4<IPurchaseEvent, BillAttachmentsData, IIntPurchaseEventService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }
        /// <summary>
        /// Returns a new BillAttachmentsData holding only the bill UID plus the id and file name of
        /// each uploaded document, not the file content.
        /// </summary>
        public override BillAttachmentsData SaveByUid(IApiCompanyFile companyFile, BillAttachmentsData instance, bool returnEntity)
        {
            // A null list becomes empty so that the single Attachment can be added. This changes
            // the caller's instance.
            if (instance.Attachments == null)
                instance.Attachments = new List<BillAttachmentData>();
            // Lets a caller send either one Attachment or a list, or both, and all of them are
            // uploaded together.
            if (instance.Attachment != null)
                instance.Attachments.Add(instance.Attachment);

            var entity = new BillAttachmentsData
            {
                UID = instance.UID,
                Attachments = new List<BillAttachmentData>()
            };

            // Validation runs over all attachments before any upload, so one bad file means
            // nothing is uploaded. An empty list skips validation and returns the entity with no
            // attachments.
            foreach (var attach in instance.Attachments)
            {
                // For example, "Scan.PDF" gives ".pdf". A name with no extension gives "", which
                // fails the type check. A null OriginalFileName throws NullReferenceException.
                var fileExtension = Path.GetExtension(attach.OriginalFileName.ToLower());
                var validationResult = new List<ValidationResult>();

                BusinessEventAttachmentHelper.BusinessEventValidation(companyFile, instance.UID, _apiRequestContext, validationResult);


                // An unsupported extension is reported under ValidationErrorCodes.InvalidLogoType.
                if (!SupportedFileTypes.Contains(fileExtension))
                {
                    validationResult.Add(new ValidationResult(ValidationErrorCodes.InvalidLogoType, string.Empty, Severity.Error));
                }
                // Rejects both a null and a zero-length base64 string.
                if ((attach.FileBase64Content == null || attach.FileBase64Content.Length < 1))
                {
                    validationResult.Add(new ValidationResult(ValidationErrorCodes.EmptyFile, string.Empty, Severity.Error));
                }

                // All errors for this attachment are thrown together, and later attachments are
                // not checked.
                if (validationResult.Count > 0)
                {
                    throw new ValidationException(validationResult); //Send response
                }
            }

            foreach (var attach in instance.Attachments)
            {
                var fileExtension = Path.GetExtension(attach.OriginalFileName.ToLower());

                // get document service
                var attachmentService = ((ApiCompanyFile)companyFile).CreateService<Huxley.ApplicationServices.Attachment.IAttachmentService>();

                // The relationship key and the bill UID string are what GetApiEntities later uses
                // to find these documents.
                VALNEVIK.Huxley.API.Entities.IAttachmentUploadInfo attachment = attachmentService.UploadDocument(attach.OriginalFileName, FileContentType(fileExtension), attach.FileBase64Content, new AttachmentRelationship
                {
                    Key = RelationshipKey,
                    Value = instance.UID.ToString()
                });

                // we need to send back the id to the client
                entity.Attachments.Add(new BillAttachmentData
                {
                    UID = Guid.Parse(attachment.DocumentId),
                    OriginalFileName = attachment.OriginalFileName
                });
            }

            return entity;
        }

        /// <summary>
        /// The id goes straight to the attachment service as the document id.
        /// </summary>
        public override void Delete(IApiCompanyFile companyFile, OperationContext context, string id)
        {
            var attachmentService = ((ApiCompanyFile)companyFile).CreateService<Huxley.ApplicationServices.Attachment.IAttachmentService>();
            attachmentService.DeleteDocument(id);
        }

        /// <summary>
        /// Maps an extension to a MIME type, lower-casing it again, so ".PDF" gives
        /// "application/pdf". An unknown extension is returned unchanged, so ".gif" gives ".gif".
        /// </summary>
        private static string FileContentType(string fileType)
        {
            switch (fileType.ToLower())
            {
                case ".pdf":
                    return "application/pdf";
                case ".tiff":
                    return "image/tiff";
                case ".jpg":
                    return "image/jpg";
                case ".jpeg":
                    return "image/jpeg";
                case ".x-ms-png":
                    return "image/x-ms-png";
                case ".png":
                    return "image/png";
                default:
                    return fileType;
            }
        }
    }

    public class BillAttachmentRepositoryQueryHelper : QueryHelperBase2<BusinessEventEntity, BillAttachmentsData>
    {
        /// <summary>
        /// Set by GetSelectedItemPredicate and read by GetApiEntities. It lives on the instance, so
        /// it holds the id of the last predicate call.
        /// </summary>
        private string _keyUID;
        private readonly string _relationshipKey;
        public IApiRequestContext RequestContext;
        public BillAttachmentRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter, string relationshipKey)
            : base(requestLogWriter)
        {
            this.RequestLogWriter = requestLogWriter;
            this._relationshipKey = relationshipKey;
        }

        /// <summary>
        /// If _keyUID is null or not a GUID, this returns one BillAttachmentsData with a default
        /// UID and no attachment list.
        /// </summary>
        public override IQueryable<BillAttachmentsData> GetApiEntities(ApiCompanyFile accountRightCompanyFile, SD.LLBLGen.Pro.ORMSupportClasses.IPredicate entityFilter = null)
        {
            List<ValidationResult> validationResult = new List<ValidationResult>();

            var Entities = new List<BillAttachmentsData>();
            var entity = new BillAttachmentsData();
            Guid purchaseUID;
            if (_keyUID != null && Guid.TryParse(_keyUID, out purchaseUID))
            {
                // The bill is validated before its documents are read, and any error is thrown as
                // a ValidationException.
                BusinessEventAttachmentHelper.BusinessEventValidation(accountRightCompanyFile, purchaseUID, RequestContext, validationResult);
                if (validationResult.Count > 0)
                {
                    throw new ValidationException(validationResult); //Send response
                }

                entity.UID = purchaseUID;
                var attachmentService = accountRightCompanyFile.CreateService<Huxley.ApplicationServices.Attachment.IAttachmentService>();

                // The lookup uses the raw _keyUID string, while entity.UID holds the parsed Guid.
                var documents = attachmentService.Documents(new AttachmentRelationship
                {
                    Key = _relationshipKey,
                    Value = _keyUID
                }).Documents;


                // Null documents give an empty result with no entity, whereas an empty document
                // list gives one entity with an empty Attachments list.
                if (documents == null)
                {
                    return Entities.AsQueryable();
                }

                entity.Attachments = new List<BillAttachmentData>();
                // Each document makes two GetUri calls, one for the thumbnail and one for the
                // file, passing the UriType names as strings.
                entity.Attachments.AddRange(documents.Select(ar => new BillAttachmentData
                    {
                        UID = Guid.Parse(ar.DocumentId),
                        OriginalFileName = ar.FileName,
                        ThumbnailUri = attachmentService.GetUri(ar.DocumentId, Huxley.ApplicationServices.Attachment.UriType.Thumbnail.ToString()),
                        FileUri = attachmentService.GetUri(ar.DocumentId, Huxley.ApplicationServices.Attachment.UriType.File.ToString())
                    }));
            }

            Entities.Add(entity);

            return Entities.AsQueryable();
        }

        /// <summary>
        /// GetApiEntities builds its result without this query.
        /// </summary>
        public override SD.LLBLGen.Pro.QuerySpec.DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return null;
        }

        public override SD.LLBLGen.Pro.QuerySpec.EntityQuery<BusinessEventEntity> GetApiEntityQuery()
        {
            return null;
        }

        /// <summary>
        /// Besides returning a predicate on the business event Uid, this records the id for
        /// GetApiEntities.
        /// </summary>
        public override SD.LLBLGen.Pro.ORMSupportClasses.IPredicate GetSelectedItemPredicate(string id)
        {
            this._keyUID = id;

            return VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.BusinessEventFields.Uid == (object)id;
        }

        protected override Guid GetEntityIdentifier(BusinessEventEntity huxleyEntity)
        {
            // Every entity gets the empty Guid as its identifier.
            return default(Guid);
        }


        /// <summary>
        /// Always gives an empty BillAttachmentsData. Attachment data comes from GetApiEntities.
        /// </summary>
        public override Func<BusinessEventEntity, ApiCompanyFile, BillAttachmentsData> MapHuxleyLLBLEntityToApiEntity => (llblEntity, accountRightCompanyFile) =>
        {
            return new BillAttachmentsData();
        };
    }
}
