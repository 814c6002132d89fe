/*
 * Command to delete an inventory item. It carries only the base command data, which identifies the
 * target aggregate.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.InventoryItem.Events;

namespace Inventory.Core.Domain.InventoryItem.Commands
{
    public class DeleteItem : DomainCommand
    {
        public DeleteItem()
        {
        }
    }
}
