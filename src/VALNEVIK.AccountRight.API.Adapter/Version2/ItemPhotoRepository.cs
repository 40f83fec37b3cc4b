/*
 * Saves an item's photo as a replace. Any existing photo for the item UID is deleted, then the
 * photo is written again through the base save, and the result is flagged new when there was
 * nothing to delete. Construction wires the photo query and command helpers together.
 */
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Domain;
using VALNEVIK.AccountRight.API.Core.Interfaces;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    public class ItemPhotoRepository : AccountRightRepository4<IItem, IRepositoryCommandHelper4<IItem, ItemPhoto, IItemService>, IItemService, ItemEntity, ItemPhoto>
    {
        #region Constructors

        /// <summary>
        /// Each repository built this way gets its own CommandContext.
        /// </summary>
        public ItemPhotoRepository(IApiRequestLogWriter requestLogWriter) : this(new ItemPhotoRepositoryQueryHelper(requestLogWriter),
            new ItemPhotoRepositoryCommandHelper(requestLogWriter, new CommandContext()), requestLogWriter)
        {
        }

        internal ItemPhotoRepository(IRepositoryQueryHelper2<ItemEntity, ItemPhoto> queryHelper,
            IRepositoryCommandHelper4<IItem, ItemPhoto, IItemService> commandHelper, IApiRequestLogWriter requestLogWriter)
            : base(queryHelper, commandHelper, requestLogWriter)
        {
        }

        #endregion

        /// <summary>
        /// Upsert operation. Will delete all entites with the primary key in the request body
        /// and re-add them.
        /// </summary>
        public override ItemPhoto SaveByUid(IApiCompanyFile companyFile, ItemPhoto instance,
            bool returnEntity)
        {
            var isNew = false;
            // Data that is not an image is refused here, before the existing photo is removed.
            System.Drawing.Image.FromStream(new System.IO.MemoryStream(instance.Data)).Dispose();
            // A ResourceNotFoundException from the delete means no photo or no item existed, so
            // the save counts as a creation; any other exception propagates and stops the save.
            try
            {
                Delete(companyFile, new OperationContext(), instance.UID.ToString());
            }
            catch (ResourceNotFoundException)
            {
                isNew = true;
            }

            // The base save is always asked to return the entity, because the IsNew flag is set on
            // that returned result.
            var result = base.SaveByUid(companyFile, instance, true);
            result.Do(x => x.SetIsNew(isNew));
            
            return result;
        }
    }
}
