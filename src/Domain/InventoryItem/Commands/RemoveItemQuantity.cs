/*
 * Command to take a quantity of an item out of stock at a location, with the unit it is measured
 * in and the reason for the change.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.InventoryItem.Events;

namespace Inventory.Core.Domain.InventoryItem.Commands
{
    public class RemoveItemQuantity : DomainCommand
    {
        public decimal QtyRemoved { get; set; }

        public string Unit { get; set; }

        public string LocationFriendlyID { get; set; }

        public string QtyChangeReason { get;  set; }
    }
}
