/*
 * Writes, replaces and removes the image attached to an existing item through the item service.
 * Both insert overloads throw a not-found error, so a photo is only stored through the update
 * overloads, which key on the item's primary key. Delete first resolves the surrogate key to that
 * primary key and reports not-found at either missing step. The photo repository treats that
 * not-found as a new photo.
 */
using System;
using System.Drawing;
using System.IO;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Adapter.Version1;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Domain.Exceptions;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version1.Contracts;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemPhotoRepositoryCommandHelper : CommandHelperBase4<IItem, ItemPhoto, IItemService, ICommandContext>
    {
        public ItemPhotoRepositoryCommandHelper(IApiRequestLogWriter requestLogWriter,
            ICommandContext commandContext)
            : base(requestLogWriter, commandContext)
        {
        }

        #region Overrides to method implementions

        protected override ItemPhoto InsertInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            ItemPhoto apiEntity, OperationContext context,
            Func<IApiCompanyFile, string, ItemPhoto> getEntityFromSurrogateKeyFunc, Func<IItemService, IItem> newItemFactory = null,
            params object[] args)
        {
            // Always fails as not-found, so callers see the same error as for a missing item.
            throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFoundErrorCode_HuxleyRecordDoesNotExist);
        }

        protected override ItemPhoto UpdateInternal(IApiCompanyFile companyFile,
            ApiCompanyFile apiCompanyFile,
            ItemPhoto apiEntity, OperationContext context, int primaryKey, Func<IApiCompanyFile, string, ItemPhoto> getEntityFromSurrogateKeyFunc,
            params object[] args)
        {
            var service = apiCompanyFile.CreateService<IItemService>();
            // Reuses the item's existing image record or asks the service for a new one for the
            // same primary key, so the update also covers an item that had no photo yet.
            var itemImage = service.GetItemImage(primaryKey) ?? service.GetNewItemImage(primaryKey);

            // IsNew reflects the image held before this write, so it must be read before ItemImage
            // is replaced on the next lines.
            apiEntity.SetIsNew(itemImage.ItemImage == null);

            var stream = new MemoryStream(apiEntity.Data);
            // Image.FromStream decodes the request bytes and throws ArgumentException when they
            // are not a valid image, before SetItemImage is reached.
            itemImage.ItemImage = Image.FromStream(stream);
            service.SetItemImage(itemImage);

            return apiEntity;
        }

        protected override Guid InsertInternal(ApiCompanyFile apiCompanyFile,
            ItemPhoto apiEntity, OperationContext context,
            Func<IItemService, IItem> newItemFactory = null, params object[] args)
        {
            throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFoundErrorCode_HuxleyRecordDoesNotExist);
        }

        protected override Guid UpdateInternal(ApiCompanyFile apiCompanyFile,
            ItemPhoto apiEntity, OperationContext context, int primaryKey,
            params object[] args)
        {
            var service = apiCompanyFile.CreateService<IItemService>();
            var itemImage = service.GetItemImage(primaryKey) ?? service.GetNewItemImage(primaryKey);

            apiEntity.SetIsNew(itemImage.ItemImage == null);

            var stream = new MemoryStream(apiEntity.Data);
            itemImage.ItemImage = Image.FromStream(stream);
            service.SetItemImage(itemImage);

            // Same steps as the overload above; this one returns only the UID from the request
            // body.
            return apiEntity.UID;
        }

        protected override void DeleteInternal(ApiCompanyFile apiCompanyFile,
            OperationContext operationContext, string surrogateKey, IRepositoryQueryHelper queryHelper)
        {
            // A surrogate key that does not resolve to an item is reported as not-found, and so is
            // an item without an image record.
            var primaryKey = queryHelper.GetPrimaryKeyValue(apiCompanyFile, surrogateKey);
            if (primaryKey == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFoundErrorCode_HuxleyRecordDoesNotExist);
            }

            var service = apiCompanyFile.CreateService<IItemService>();
            var itemImage = service.GetItemImage(primaryKey.Value);
            if (itemImage == null)
            {
                throw new ResourceNotFoundException(ResourceNotFoundErrorCode.ResourceNotFoundErrorCode_HuxleyRecordDoesNotExist);
            }
            service.RemoveItemImage(itemImage);
        }
        #endregion Overrides to method implementions
    }
}
