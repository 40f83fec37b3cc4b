/*
 * Lists the attachments linked to one spend-money record. GetSelectedItemPredicate must run first:
 * it stores the requested id in spendmoneyUID, which GetApiEntities later parses and uses as the
 * "SpendMoneyUID" relationship value when asking the attachment service for documents. The
 * remaining overrides return null, a default Guid or an empty AttachmentsData, so attachment data
 * comes only from GetApiEntities.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using HuxleyAttachmentRelationship  = VALNEVIK.Huxley.API.Entities.AttachmentRelationship;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class AttachmentRepositoryQueryHelper : QueryHelperBase2<BusinessEventEntity, AttachmentsData>
    {
        private const string RelationshipKey = "SpendMoneyUID";
        private string spendmoneyUID;

        public AttachmentRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        public override IQueryable<AttachmentsData> GetApiEntities(ApiCompanyFile accountRightCompanyFile, IPredicate entityFilter = null)
        {
            var list = new List<AttachmentsData>();

            var entity = new AttachmentsData();

            // When no id was stored or it is not a GUID, the result is one AttachmentsData with no
            // UID or attachments rather than an empty list.
            if (!System.Guid.TryParse(spendmoneyUID, out var spendMoneyUid))
            {
                list.Add(entity);
                return list.AsQueryable();
            }
            entity.UID = spendMoneyUid;

            var service = accountRightCompanyFile.CreateService<IAttachmentService>();
            var attachments = service.Documents(new HuxleyAttachmentRelationship
            {
                Key = RelationshipKey,
                Value = spendmoneyUID
            }).Documents;

            // Here, unlike the bad-id case, the list comes back empty with no entity at all.
            if (attachments == null)
            {
                // null there are no attachments here
                return list.AsQueryable();
            }

            entity.Attachments = new List<AttachmentData>();

            // AddRange enumerates the Select at once, so the two GetUri calls per document, for
            // the thumbnail and the preview, happen here; a DocumentId that is not a GUID throws
            // FormatException.
            entity.Attachments.AddRange(
                attachments.Select(ar =>
                {
                    var attachment = new AttachmentData();
                    attachment.UID = System.Guid.Parse(ar.DocumentId);
                    attachment.OriginalFileName = ar.FileName;
                    attachment.ThumbnailUri = service.GetUri(ar.DocumentId, UriType.Thumbnail.ToString());
                    attachment.FileUri = service.GetUri(ar.DocumentId, UriType.Preview.ToString());
                    return attachment;
                }));

            list.Add(entity);
            return list.AsQueryable();
        }
        public override DynamicQuery<QueryEntity> GetPrimaryKeyQuery(string surrogateKey)
        {
            return null;
        }

        public override EntityQuery<BusinessEventEntity> GetApiEntityQuery()
        {
            return null;
        }

        /// <summary>
        /// Besides building the predicate on BusinessEventFields.Uid, this records id in the
        /// instance field that GetApiEntities depends on, so it has to be called first on the same
        /// instance.
        /// </summary>
        public override IPredicate GetSelectedItemPredicate(string id)
        {
            spendmoneyUID = id;
            return BusinessEventFields.Uid == id;
        }

        protected override System.Guid GetEntityIdentifier(BusinessEventEntity huxleyEntity)
        {
            return default(System.Guid);
        }

        /// <summary>
        /// Returns a new empty AttachmentsData for any entity; populated attachment data is built
        /// only in GetApiEntities.
        /// </summary>
        public override System.Func<BusinessEventEntity, ApiCompanyFile, AttachmentsData> MapHuxleyLLBLEntityToApiEntity => (llblEntity, accountRightCompanyFile) => new AttachmentsData();
    }
}
