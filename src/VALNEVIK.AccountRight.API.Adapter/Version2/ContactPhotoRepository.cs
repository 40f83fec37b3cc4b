/*
 * Exposes a contact card's photo as a repository entity over the card service. The query helper
 * reads cards of four types together with their stored images, and the command helper writes or
 * removes a card's image. Saving goes through ContactPhotoRepository.SaveByUid, which first checks
 * that the bytes form an image, then deletes any existing photo and then runs the base save; a
 * not-found from that delete marks the result as new. Both insert overloads throw not-found, so in
 * this code a photo is written only through the update path, for a card that already exists.
 * Single reads, updates and deletes all apply the request's scope list, so a card whose type the
 * scopes exclude behaves as if it did not exist.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    using VALNEVIK.AccountRight.API.Adapter.Common;
    using VALNEVIK.AccountRight.API.Core.Domain;
    using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
    using VALNEVIK.AccountRight.API.Core.Interfaces;
    using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
    using VALNEVIK.AccountRight.API.Version1.Contracts;
    using VALNEVIK.AccountRight.API.Version2.Contracts;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
    using SD.LLBLGen.Pro.ORMSupportClasses;
    using SD.LLBLGen.Pro.QuerySpec;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using FunctionalExtensions = VALNEVIK.AccountRight.API.Core.Utilities.Extensions.FunctionalExtensions;

    public class ContactPhotoRepository : AccountRightRepository4<global::VALNEVIK.Huxley.API.Entities.ICard, IRepositoryCommandHelper4<global::VALNEVIK.Huxley.API.Entities.ICard, ContactPhoto, ICardService>, ICardService, CardEntity, ContactPhoto>
    {
        /// <summary>
        /// Builds its own query helper and a command helper with a fresh CommandContext, all
        /// sharing one request log writer; that writer's request context carries the scopes both
        /// helpers read.
        /// </summary>
        public ContactPhotoRepository(IApiRequestLogWriter requestLogWriter)
            : this(new ContactPhotoRepositoryQueryHelper(requestLogWriter), new ContactPhotoRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        /// <summary>
        /// Takes the two helpers ready made, so code in the assembly can supply other
        /// implementations of the helper interfaces.
        /// </summary>
        internal ContactPhotoRepository(IRepositoryQueryHelper2<CardEntity, ContactPhoto> queryHelper, IRepositoryCommandHelper4<global::VALNEVIK.Huxley.API.Entities.ICard, ContactPhoto, ICardService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }

        public override ContactPhoto SaveByUid(IApiCompanyFile companyFile, ContactPhoto instance, bool returnEntity)
        {
            // Stays false when a photo existed and was deleted; only a not-found from Delete sets
            // it.
            bool isNew = false;

            // Data that is not an image is refused here, before the existing photo is removed.
            System.Drawing.Image.FromStream(new MemoryStream(instance.Data)).Dispose();

            try
            {
                // Any existing photo is removed before the new one is written. DeleteInternal
                // throws not-found for three cases: a card it cannot resolve, a card outside the
                // scopes, or a card without an image. All three are treated here as the photo
                // being new.
                this.Delete(companyFile, new OperationContext(), instance.UID.ToString());
            }
            catch (ResourceNotFoundException)
            {
                isNew = true;
            }

            // The base save is always asked to return the entity, whatever returnEntity says,
            // because the new flag is set on that returned object on the next line.
            var result = base.SaveByUid(companyFile, instance, true);
            // The result is marked new only when nothing was deleted, as for a first photo on a
            // customer, and not new when an older photo was replaced.
            result.Do<IBaseEntity>(x => x.SetIsNew(isNew));

            return result;
        }
    }

    /// <summary>
    /// Writes and removes a card's image through a card service created for the company file. Any
    /// card that is missing, or whose type the request's scopes exclude, is refused as not found.
    /// </summary>
    public class ContactPhotoRepositoryCommandHelper : CommandHelperBase4<global::VALNEVIK.Huxley.API.Entities.ICard, ContactPhoto, ICardService, ICommandContext>
    {
        public ContactPhotoRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter, ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        /// <summary>
        /// Both insert overloads throw the same not-found error, so a photo cannot be created
        /// through the insert path.
        /// </summary>
        protected override ContactPhoto InsertInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, ContactPhoto apiEntity, OperationContext context, Func<IApiCompanyFile, string, ContactPhoto> getEntityFromSurrogateKeyFunc, Func<ICardService, global::VALNEVIK.Huxley.API.Entities.ICard> newItemFactory = null, params object[] args)
        {
            throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
        }

        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile, ContactPhoto apiEntity, OperationContext context, Func<ICardService, global::VALNEVIK.Huxley.API.Entities.ICard> newItemFactory = null, params object[] args)
        {
            throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
        }

        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile, ContactPhoto apiEntity, OperationContext context, int primaryKey, params object[] args)
        {
            // Delegates to the full overload with no company file and no surrogate-key lookup;
            // that overload reads neither. It returns the UID of the entity it was given.
            return this.UpdateInternal(null, apiCompanyFile, apiEntity, context, primaryKey, null, args).UID;
        }

        protected override ContactPhoto UpdateInternal(IApiCompanyFile companyFile, ApiCompanyFile apiCompanyFile, ContactPhoto apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, ContactPhoto> getEntityFromSurrogateKeyFunc, params object[] args)
        {
            var huxleyCardService = apiCompanyFile.CreateService<ICardService>();
            // Reuses the card's image record when there is one, otherwise gets a new record for
            // the same card key, so the SetCardImage call below covers both a first photo and a
            // later one.
            var huxCardImage = huxleyCardService.GetCardImage(primaryKey) ??
                            huxleyCardService.GetNewCardImage(primaryKey);

            var huxCard = huxleyCardService.GetItemById(primaryKey);
            // The card is checked after the image record is fetched but before anything is
            // written, so a missing or out-of-scope card leaves the stored image untouched. The
            // new flag set next depends on whether the record already held an image.
            this.ValidateCard(huxCard);

            ((IBaseEntity)apiEntity)?.SetIsNew(huxCardImage.Image == null);

            // Bit daunting but its the conversion from byte[] to a System.Drawing.Image
            var memoryStream = new MemoryStream(apiEntity.Data);
            // Invalid bytes throw ArgumentException here. The stream stays open because an Image
            // made by FromStream needs its stream for as long as the image lives.
            huxCardImage.Image = System.Drawing.Image.FromStream(memoryStream);

            // Writes the record back, whether it was fetched or newly made.
            huxleyCardService.SetCardImage(huxCardImage);

            return apiEntity;
        }

        protected override void DeleteInternal(ApiCompanyFile apiCompanyFile, OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // The surrogate key is the card's UID string; a key the query helper cannot resolve
            // gives null.
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            if (primaryKey == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
            }

            var huxleyCardService = apiCompanyFile.CreateService<ICardService>();
            var huxCardImage = huxleyCardService.GetCardImage((int)primaryKey);
            var huxCard = huxleyCardService.GetItemById((int)primaryKey);
            // The card is validated before the image is checked, so a card outside the scopes
            // reports not-found even when it has a photo. Every failure in this method uses the
            // same error code, so callers cannot tell the cases apart.
            this.ValidateCard(huxCard);

            if (huxCardImage == null)
            {
                // A card that exists but has no image is also not-found, and SaveByUid relies on
                // this to detect a first photo.
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
            }
                           
            huxleyCardService.RemoveCardImage(huxCardImage);
        }

        /// <summary>
        /// Throws not-found for a null card. Otherwise the card passes unless the scopes call for
        /// filtering by contact type and the card's type is not among the types mapped from those
        /// scopes.
        /// </summary>
        private void ValidateCard(global::VALNEVIK.Huxley.API.Entities.ICard card)
        {
            if (card == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
            }

            var huxleyCardType = card.Type;

            string[] scopesHeaderValues = this.RequestLogWriter.ApiRequestContext.ScopesList;
            if (!ContactCommonUtils.ShouldFilterByContactType(scopesHeaderValues))
            {
                // When the scopes do not call for filtering, any card type is accepted, including
                // types outside the four the query helper reads.
                return;
            }

            var actualCardType = ContactCommonUtils.MapScopesToCardTypes(scopesHeaderValues);
            bool flag = actualCardType.Contains(huxleyCardType);

            if (!flag)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.VALNEVIK_000003);
            }
        }
    }

    /// <summary>
    /// Builds the card queries behind photo reads and maps each card row to a ContactPhoto, or to
    /// null when the card has no image.
    /// </summary>
    internal class ContactPhotoRepositoryQueryHelper : QueryHelperBase2<CardEntity, ContactPhoto>
    {
        public ContactPhotoRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        public override EntityQuery<CardEntity> GetApiEntityQuery()
        {
            // Limits cards to the customer, employee, personal and supplier types and loads only
            // the key, UID, type and change counter fields. The prefetch brings each card's images
            // with just their binary and change counter, which the mapping below needs.
            return new global::VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses.QueryFactory().Card.Where(global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.CardType.In(new object[]
                {
                    global::VALNEVIK.Huxley.API.Entities.CardType.Customer,
                    global::VALNEVIK.Huxley.API.Entities.CardType.Employee,
                    global::VALNEVIK.Huxley.API.Entities.CardType.Personal,
                    global::VALNEVIK.Huxley.API.Entities.CardType.Supplier
                }))
              .Include(
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.RecordId,
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.Uid,
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.CardType,
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.ChangeCtr)
              .WithPath(global::VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses.CardEntity.PrefetchPathCardImages.WithInclusions(
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardImageFields.ImageBinary,
                  global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardImageFields.ChangeCtr));
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            string[] scopesHeaderValues = this.RequestLogWriter.ApiRequestContext.ScopesList;
            // new Guid throws FormatException for an id that is not a GUID string, before any
            // predicate is built.
            var uidPredicate = global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.Uid == new Guid(id);

            if (ContactCommonUtils.ShouldFilterByContactType(scopesHeaderValues))
            {
                var actualCardType = ContactCommonUtils.MapScopesToCardTypes(scopesHeaderValues);
                // With scope filtering on, a card matches only if its UID matches and its type is
                // one mapped from the scopes, so a card of any other type is not found. Without
                // filtering, only the UID is matched.
                return global::VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses.CardFields.CardType.In(actualCardType).And(uidPredicate);
            }

            return uidPredicate;
        }

        protected override Guid GetEntityIdentifier(CardEntity huxleyEntity)
        {
            // A card row with no UID maps to Guid.Empty.
            return huxleyEntity.Uid.GetValueOrDefault();
        }

        public override Func<CardEntity, ApiCompanyFile, ContactPhoto> MapHuxleyLLBLEntityToApiEntity
        {
            get { return (llblEntity, accountRightCompanyFile) =>
                {
                    // When the card has no prefetched image, the mapping returns null, so reading
                    // a card whose photo was deleted yields null rather than an empty photo.
                    if (llblEntity.CardImages.Count != NumberConstants.Zero)
                    {
                        // Only the first prefetched image is used: its binary becomes Data and its
                        // change counter, as a long, becomes RowVersion. Type is derived from the
                        // card's own type.
                        return new ContactPhoto
                        {
                            UID = this.GetEntityIdentifier(llblEntity),
                            Type = ((global::VALNEVIK.Huxley.API.Entities.CardType)llblEntity.CardType).GetContactType(),
                            Data = llblEntity.CardImages.FirstOrDefault().Maybe(x => x.ImageBinary, null),
                            RowVersion = llblEntity.CardImages.FirstOrDefault().Maybe(x => x.ChangeCtr.ToLong(), 0)
                        };
                    }

                    return null;
                }; }
        }
    }
}
