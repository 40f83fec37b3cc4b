/*
 * Validates and uploads spend-money attachments, and deletes them by document id. SaveByUid first
 * checks every attachment's file extension against SupportedFileTypes, then uploads each file
 * through the company file's attachment service. Each upload is linked under the "SpendMoneyUID"
 * relationship, which AttachmentRepositoryQueryHelper reads back. FileContentType turns the
 * extension into the content type sent with each upload.
 */
using System.IO;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Base;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class AttachmentRepository : AccountRightRepository4<ICashPaymentEvent, IRepositoryCommandHelper4<ICashPaymentEvent, AttachmentsData, ICashPaymentService>, ICashPaymentService, BusinessEventEntity, AttachmentsData>
    {
        public AttachmentRepository(IApiRequestLogWriter requestLogWriter)
            : this(new AttachmentRepositoryQueryHelper(requestLogWriter), new VALNEVIK.AccountRight.API.Adapter.Version2.Attachment.AttachmentRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        { }

        internal AttachmentRepository(IRepositoryQueryHelper2<BusinessEventEntity, AttachmentsData> queryHelper, IRepositoryCommandHelper4<ICashPaymentEvent, AttachmentsData, ICashPaymentService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {

        }

        public override AttachmentsData SaveByUid(IApiCompanyFile companyFile, AttachmentsData instance, bool returnEntity)
        {
            var result = new AttachmentsData() {
                UID = instance.UID,
                Attachments = new List<AttachmentData>()
            };

            // The whole list is checked before the upload loop starts, so a bad file type in any
            // attachment means none of the files are uploaded.
            foreach (var attachment in instance.Attachments)
            {
                // The extension keeps its dot and comes from the lowercased name, so "Scan.PDF"
                // gives ".pdf" and passes, while "receipt" with no extension gives an empty string
                // and fails.
                var fileType = Path.GetExtension(attachment.OriginalFileName.ToLower());
                var validationErrors = new List<ValidationResult>();
                if (!SupportedFileTypes.Contains(fileType))
                {
                    validationErrors.Add(new ValidationResult(ValidationErrorCodes.AttachmentInvalidFileFormat, ""));
                }

                if (validationErrors.Count > 0)
                {
                    throw new ValidationException(validationErrors);
                }
            }

            foreach (var attachment in instance.Attachments)
            {
                var fileType = Path.GetExtension(attachment.OriginalFileName.ToLower());
                // The cast requires the company file to be an ApiCompanyFile; any other
                // implementation throws InvalidCastException here.
                var uploadDocument = ((ApiCompanyFile)companyFile).CreateService<IAttachmentService>();

                // Each file is linked to the spend-money record by the key "SpendMoneyUID" and the
                // request UID, the same pair the query helper uses to list attachments.
                var uploadHuxleyAttachmentsResult = uploadDocument.UploadDocument(attachment.OriginalFileName, FileContentType(fileType),
                    attachment.FileBase64Content, new AttachmentRelationship
                    {
                        Key = "SpendMoneyUID",
                        Value = instance.UID.ToString()
                    });

                // Guid.Parse throws FormatException if the returned DocumentId is not a GUID; the
                // file name is taken from the service result, not from the request.
                result.Attachments.Add(new AttachmentData(){ UID = System.Guid.Parse(uploadHuxleyAttachmentsResult.DocumentId), OriginalFileName = uploadHuxleyAttachmentsResult.OriginalFileName });
            }

            return result;
        }

        public override void Delete(IApiCompanyFile companyFile, OperationContext context, string id)
        {
            var deleteDocument = ((ApiCompanyFile)companyFile).CreateService<IAttachmentService>();
            deleteDocument.DeleteDocument(documentId:id);
        }

        /// <summary>
        /// Lowercase extensions with leading dots, compared exactly with Path.GetExtension output,
        /// so ".tif" or ".gif" are rejected.
        /// </summary>
        static readonly string[] SupportedFileTypes = new string[] { ".pdf", ".tiff", ".jpg", ".jpeg", ".x-ms-png", ".png"};

        /// <summary>
        /// Maps a known extension to its content type, e.g. ".jpeg" to "image/jpeg"; an unknown
        /// extension is returned unchanged, though SaveByUid only passes extensions already in
        /// SupportedFileTypes.
        /// </summary>
        static string FileContentType(string fileType)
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
}
