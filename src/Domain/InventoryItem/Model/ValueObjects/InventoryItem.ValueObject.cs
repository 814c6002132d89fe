/*
 * Groups an item name, a decimal quantity and its unit into one value object.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.InventoryItem.Model.ValueObjects
{ 
    public class ItemQuantity : ValueObject<ItemQuantity>
    {
        public string ItemName { get; set; } = null!;
        public decimal Quantity { get; set; }
        public string Unit { get; set; } = null!;
    }
}
