/*
 * Message holding a single Guid, published on the PubSub hub after item-type read-model writes.
 */
namespace Inventory.Core.Domain.InventoryItem.Notifications
{
	public class InventoryItemTypeChanged
	{
		public Guid ID { get; set; }
	}
}
