/*
 * Lookup entry for an item with purchase and inventory flags and an optional inventoried item
 * record id.
 */
namespace VALNEVIK.AccountRight.API.Adapter.Common
{
    using System;

    public interface IItemLookup : ILookup
    {
        bool IsPurchased { get; set; }

        bool IsInventoried { get; set; }

        Nullable<int> InventoriedItemRecordId { get; set; }
    }
}
