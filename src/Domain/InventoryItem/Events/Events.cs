/*
 * Defines the events that InventoryItem yields from its command handlers. Most are replayed
 * through its Apply methods to rebuild the item's fields. Each event derives from DomainEvent and
 * carries only the values its Apply method needs. Identifiers such as ID, AggregateID, Created and
 * CreatedBy are set by the handler on those base members. Some events set absolute values, such as
 * ItemCounted and ItemQuantityConfigurationChanged. Others adjust quantities by a delta:
 * ItemQuantityAdded and ItemQuantityRemoved.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.InventoryItem.Events
{ 
    /// <summary>
    /// Applying this throws on an empty Name or LocationFriendlyID, or on a negative par or reorder
    /// quantity. PreferredVendor is stored as DefaultVendorCode.
    /// </summary>
    public class ItemAdded : DomainEvent
    {
        public string Name { get; set; } = null!;
        public string SKU { get; set; } = null!;
        public decimal ParQuantity { get; set; }
        public decimal ReorderPointQuantity { get; set; }
        public string LocationFriendlyID { get; set; } = null!;
        public string PreferredVendor { get; set; } = null!;
        public string GroupName { get; set; } = null!;
        public string Unit { get; set; } = null!;
        public decimal Cost { get; set; }
        public int SortNumber { get; set; }
    }
    /// <summary>
    /// Applying it overwrites QuantityOnHand with Qty and resets QuantityOnOrder to zero.
    /// </summary>
    public class ItemCounted : DomainEvent
    {
        public decimal Qty { get; set; }
        public string Unit { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public Guid CountingSessionID { get; set; }
        public bool IsFinalSubmitCount { get; set; }
        public bool IsPartialCount { get; set; }
    }
    public class ItemArchived : DomainEvent
    {
    }
    public class ItemDeleted : DomainEvent
    {
    }
    public class PreferredVendorChanged : DomainEvent
    {
        public string Vendor { get; set; } = null!;
    }
    public class ItemQuantityConfigurationChanged : DomainEvent
    {
        public decimal ParQuantity { get; set; }
        public decimal ReorderPointQuantity { get; set; }
    }
    public class ItemAssignedToGroup : DomainEvent
    {
        public string GroupName { get; set; } = null!;
    }
    public class ItemUnitChanged : DomainEvent
    {
        public string Unit { get; set; } = null!;
    }
    public class ItemCostChanged : DomainEvent
    {
        public decimal Cost { get; set; }
    }
    public class ItemSorted : DomainEvent
    {
        public int SortNumber { get; set; }
    }
    /// <summary>
    /// Replaces Name, SKU, LocationFriendlyID and Unit together, so every field must be filled even
    /// when only one changed.
    /// </summary>
    public class ItemBasicInfoUpdated : DomainEvent
    {
        public string Name { get; set; } = null!;
        public string SKU { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public string Unit { get; set; } = null!;
    }
    /// <summary>
    /// RequiredQuantity is par minus the counted quantity, for example 10 - 3 = 7. Applying it sets
    /// QuantityOnOrder to that amount.
    /// </summary>
    public class ItemCountWasBelowReorderPoint : DomainEvent
    {
        public string VendorForItem { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public decimal RequiredQuantity { get; set; }
        public string Unit { get; set; } = null!;
    }
    public class ItemDisposed : DomainEvent
    {
        public decimal QtyDisposed { get; set; }
        public string Unit { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public DisposalReason Reason { get; set; }
        public decimal WasteValue { get; set; }
    }
    public class ItemSKUChanged : DomainEvent
    {
        public string SKU { get; set; } = null!;
    }
    /// <summary>
    /// QtyRemoved is subtracted from QuantityOnHand, with the result floored at zero.
    /// </summary>
    public class ItemQuantityRemoved : DomainEvent
    {
        public decimal QtyRemoved { get; set; }
        public string Unit { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public string QtyChangeReason { get; set; } = null!;
    }
    public class ItemQuantityAdded : DomainEvent
    {
        public decimal QtyAdded { get; set; }
        public string Unit { get; set; } = null!;
        public string LocationFriendlyID { get; set; } = null!;
        public string QtyChangeReason { get; set; } = null!;
    }
}
