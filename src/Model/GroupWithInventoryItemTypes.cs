/*
 * Pairs a group's friendly ID with the inventory item types it contains.
 */
using Inventory.Core.Domain.InventoryItem.ReadModel;

namespace Inventory.Core.Model
{
    public class GroupWithInventoryItemTypes
    {
        public string FriendlyID { get; set; }

        public List<InventoryItemType> Items { get; set; }
    }
}
