/*
 * Reads item photos with LLBLGen. The query loads only each item's record id and UID, plus its
 * image binary and change counter. The predicate selects by UID, and the mapper turns an item with
 * images into an ItemPhoto.
 */
using System;
using System.Linq;
using VALNEVIK.AccountRight.API.Adapter.Common;
using VALNEVIK.AccountRight.API.Core.Utilities.Extensions;
using VALNEVIK.AccountRight.API.Version2.Contracts;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.QuerySpec;
using SD.LLBLGen.Pro.QuerySpec.Adapter;

namespace VALNEVIK.AccountRight.API.Adapter.Version2
{
    internal class ItemPhotoRepositoryQueryHelper : QueryHelperBase2<ItemEntity, ItemPhoto>
    {
        public ItemPhotoRepositoryQueryHelper(IApiRequestLogWriter requestLogWriter)
            : base(requestLogWriter)
        {
        }

        public override EntityQuery<ItemEntity> GetApiEntityQuery()
        {
            return new QueryFactory().Item.Include(ItemFields.RecordId, ItemFields.Uid)
                .WithPath(ItemEntity.PrefetchPathItemImages.WithInclusions(ItemImageFields.ImageBinary, ItemImageFields.ChangeCtr));
        }

        public override IPredicate GetSelectedItemPredicate(string id)
        {
            // The id must be a GUID string; new Guid throws FormatException for any other text.
            return ItemFields.Uid == new Guid(id);
        }

        protected override Guid GetEntityIdentifier(ItemEntity huxleyEntity)
        {
            // An item with a null Uid maps to Guid.Empty.
            return huxleyEntity.Uid.GetValueOrDefault();
        }

        public override Func<ItemEntity, ApiCompanyFile, ItemPhoto> MapHuxleyLLBLEntityToApiEntity
        {
            get
            {
                return (llblEntity, accountRightCompanyFile) =>
                {
                    // Items without an image map to null rather than an empty photo, so an item
                    // with no photo yields no result.
                    if (llblEntity.ItemImages.Count == 0) return null;
                    // Only the first image is used, and its change counter becomes the RowVersion
                    // as a long.
                    var result = new ItemPhoto()
                    {
                        UID = GetEntityIdentifier(llblEntity),
                        Data = llblEntity.ItemImages.FirstOrDefault().Maybe(x => x.ImageBinary),
                        RowVersion = llblEntity.ItemImages.FirstOrDefault().Maybe(x => x.ChangeCtr.ToLong())
                    };
                    return result;
                };
            }
        }
    }
}
