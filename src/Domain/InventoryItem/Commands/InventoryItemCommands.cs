/*
 * Defines the command messages sent to the inventory item aggregate. Each one derives from
 * DomainCommand, and InventoryItem handles it by yielding matching events. The data-annotation
 * [Required] marks are for validation. Where a property also has the C# required modifier, callers
 * must set it in the object initializer.
 */
using System.ComponentModel.DataAnnotations;
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.InventoryItem.Commands
{ 
    /// <summary>
    /// Creates an item. Name and Unit are non-nullable and required here. Null-valued optional
    /// strings still reach the ItemAdded event as null.
    /// </summary>
    public class AddItem: DomainCommand
    {
        [Required] public string Name { get; set; } = null!;
        [Required] public decimal ParQuantity { get; set; }
        [Required] public decimal ReorderPointQuantity { get; set; }
        [Required] public string Unit { get; set; } = null!;
        public string? SKU { get; set; }
        public string? LocationFriendlyID { get; set; }
        public string? PreferredVendor { get; set; }
        public string? GroupName { get; set; }
        public decimal Cost { get; set; }
        public int SortNumber { get; set; }
    }
    /// <summary>
    /// Same fields as AddItem, but Unit is optional. The handler either creates the item or emits
    /// one change event per field group that differs from the current state.
    /// </summary>
    public class BulkLoadItem : DomainCommand
    {
        [Required] public string Name { get; set; } = null!;
        [Required] public decimal ParQuantity { get; set; }
        [Required] public decimal ReorderPointQuantity { get; set; }
        public string? SKU { get; set; }
        public string? LocationFriendlyID { get; set; }
        public string? PreferredVendor { get; set; }
        public string? GroupName { get; set; }
        public string? Unit { get; set; }
        public decimal Cost { get; set; }
        public int SortNumber { get; set; }
    }
    /// <summary>
    /// Records a physical count. The handler rejects an empty CountingSessionID at enumeration
    /// time, so the Guid.Empty default below is never accepted.
    /// </summary>
    public class CountItem: DomainCommand
    {
        [Required] public required decimal Qty { get; set; }
        [Required] public required string Unit { get; set; } = null!;
        [Required] public required string LocationFriendlyID { get; set; }
        [Required] public required Guid CountingSessionID { get; set; } = Guid.Empty;
        /// <summary>
        /// Only a final-submit count can trigger the below-reorder-point event.
        /// </summary>
        public bool IsFinalSubmitCount { get; set; }
        public bool IsPartialCount { get; set; }
    }
    public class ChangePreferredVendor : DomainCommand
    {
        public string Vendor { get; set; } = null!;
    }
    public class ChangeItemQuantityConfiguration : DomainCommand
    {
        public decimal ParQuantity { get; set; }
        public decimal ReorderPointQuantity { get; set; }
    }
    public class AssignToGroup: DomainCommand
    {
        public string GroupName { get; set; } = null!;
    }
    public class ChangeItemUnit : DomainCommand
    {
        public string Unit { get; set; } = null!;
    }
    public class ChangeItemCost : DomainCommand
    {
        public decimal Cost { get; set; }
    }
    public class ChangeItemSKU : DomainCommand
    {
        public string SKU { get; set; } = null!;
    }
    public class ArchiveItem : DomainCommand
    {
    }
    /// <summary>
    /// QtyAdded is not checked here. Applying the resulting event throws if it is negative or if
    /// LocationFriendlyID is null or empty.
    /// </summary>
    public class AddItemQuantity: DomainCommand
    {
        public decimal QtyAdded { get; set; }
        public string? Unit { get; set; }
        public string? LocationFriendlyID { get; set; }
        public string? QtyChangeReason { get; set; }
    }
}
