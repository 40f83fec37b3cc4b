// Stand-in for Huxley's item services (the item service and the item container service) and its inventory journal
// services (inventory adjustments and builds).
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface IItemService : IBusinessObjectService<IItem>
    {
        IItemCustomFieldValue GetNewItemCustomFieldValue();

        /// <summary>Gives the item its inventoried part (or takes it away).</summary>
        void MakeInventoried(IItem item, bool isInventoried);

        void MakePurchased(IItem item, bool isPurchased);

        void MakeSold(IItem item, bool isSold);

        IItemAutoBuild GetNewItemAutoBuild();

        IItemAutoBuildLine GetNewItemAutoBuildLine();

        /// <summary>The photo of the item; null when it has none.</summary>
        IItemImage GetItemImage(int itemId);

        /// <summary>A new, unsaved photo of the item.</summary>
        IItemImage GetNewItemImage(int itemId);

        /// <summary>Saves the photo of its item (adds it or replaces the item's photo).</summary>
        void SetItemImage(IItemImage itemImage);

        void RemoveItemImage(IItemImage itemImage);
    }

    public interface IInventoryAdjustmentEventService : IBusinessObjectService<IInventoryAdjustmentEvent>
    {
        IInventoryAdjustmentEventLine GetNewLine();
    }

    public interface IBuildItemEventService : IBusinessObjectService<IBuildItemEvent>
    {
        IBuildItemEventLine GetNewLine();
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>An object container prepared by a container service.</summary>
    public interface ICompositeObject<out TContainer>
    {
        TContainer ObjectContainer { get; }
    }

    /// <summary>An item to save, with its photo, and whether its bought or sold part changes.</summary>
    public interface IItemContainer
    {
        IItem Item { get; set; }

        /// <summary>The item's photo to save with it; null leaves the photo as it is.</summary>
        IItemImage ItemImage { get; set; }

        bool IsPurchasedStateChanged { get; set; }

        bool IsSoldStateChanged { get; set; }
    }

    public interface IItemContainerService
    {
        /// <summary>A container of the item with the record id (the parameters are not used here); its Item is null when
        /// there is no such item.</summary>
        ICompositeObject<IItemContainer> GetCompositeObjectById(object parameters, int id);

        /// <summary>A container of a new item.</summary>
        ICompositeObject<IItemContainer> GetCompositeObjectNewContainer(object parameters);

        /// <summary>Saves the container's item (inserted when new, else updated; validation errors throw a
        /// HuxleyValidationException, a stale row version a HuxleyDataChangedConflictException) and its photo when given.</summary>
        void ProcessContainer(IItemContainer container);
    }
}

namespace VALNEVIK.Huxley.Services.API.Entities
{
    /// <summary>An item with its UID (set before the first save to choose the new item's UID).</summary>
    public interface ISAPIItem : IItem
    {
        System.Guid? UID { get; set; }
    }
}
