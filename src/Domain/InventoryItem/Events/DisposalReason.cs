/*
 * Reasons an item disposal can record, with Other for unlisted causes.
 */
namespace Inventory.Core.Domain.InventoryItem.Events;

public enum DisposalReason
{
    Expired,
    Damaged,
    Spoiled,
    Other
}
