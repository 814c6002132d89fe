/*
 * Expands an inventory item whose Unit holds a comma-separated list into one entry per unit,
 * either as count rows for a counting session or as per-unit copies of the item. Both methods are
 * lazy iterators, so the item is read only when the result is enumerated, and again on each new
 * enumeration.
 */
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Model;
using System;
using System.Collections.Generic;

namespace Inventory.Core.Extensions
{
    public static class InventoryItemTypeExtensions
    {
        /// <summary>
        /// Every row gets the same session ID, item ID, par and vendor; only Unit varies between
        /// rows.
        /// </summary>
        public static IEnumerable<CountItemModel> GetCountItemModelsByUnit(this InventoryItemType inventoryItem, Guid countingSessionID)
        {
            {
                // A null or empty Unit still yields exactly one count row, with Unit set to an
                // empty string rather than null.
                if (string.IsNullOrEmpty(inventoryItem.Unit))
                {
                    yield return new CountItemModel()
                    {
                        CountingSessionID = countingSessionID,
                        InventoryItemID = inventoryItem._id,
                        ItemName = inventoryItem.Name,
                        Unit = string.Empty,
                        LocationFriendlyID = inventoryItem.LocationFriendlyID,
                        SortNumber = inventoryItem.SortNumber,
                        ParQuantity = inventoryItem.ParQuantity,
                        PreferredVendor = inventoryItem.PreferredVendor
                    };
                }
                else
                {
                    // Split does not trim: "case, each" yields "case" and " each", and
                    // "case,,each" yields an empty unit between them.
                    foreach (var unit in inventoryItem.Unit.Split(","))
                    {
                        yield return new CountItemModel()
                        {
                            CountingSessionID = countingSessionID,
                            InventoryItemID = inventoryItem._id,
                            ItemName = inventoryItem.Name,
                            Unit = unit,
                            LocationFriendlyID = inventoryItem.LocationFriendlyID,
                            SortNumber = inventoryItem.SortNumber,
                            ParQuantity = inventoryItem.ParQuantity,
                            PreferredVendor = inventoryItem.PreferredVendor
                        };
                    }
                }
            }
        }

        public static IEnumerable<InventoryItemType> GetItemsByUnit(this InventoryItemType inventoryItem)
        {
            if (string.IsNullOrEmpty(inventoryItem.Unit))
            {
                // With no unit list the original instance is returned, not a copy, so changes to
                // it affect the caller's item.
                yield return inventoryItem;
            }
            else
            {
                foreach (var unit in inventoryItem.Unit.Split(","))
                {
                    // Each copy keeps the source _id, so several results can share one ID;
                    // properties not listed here keep their defaults.
                    yield return new InventoryItemType()
                    {
                        _id = inventoryItem._id,
                        InventoryItemAggregateID = inventoryItem.InventoryItemAggregateID,
                        Name = inventoryItem.Name,
                        Unit = unit,
                        SKU = inventoryItem.SKU,
                        LocationFriendlyID = inventoryItem.LocationFriendlyID,
                        SortNumber = inventoryItem.SortNumber,
                        ParQuantity = inventoryItem.ParQuantity,
                        ReorderPointQuantity = inventoryItem.ReorderPointQuantity,
                        PreferredVendor = inventoryItem.PreferredVendor,
                        GroupName = inventoryItem.GroupName,
                        Cost = inventoryItem.Cost,
                        IsArchived = inventoryItem.IsArchived,
                        DateUpdated = inventoryItem.DateUpdated,
                        CreatedBy = inventoryItem.CreatedBy,
                        UpdatedBy = inventoryItem.UpdatedBy
                    };
                }
            }
        }
    }
}
