/*
 * Command carrying one item's target quantity, matched by item name and unit against the order's
 * merged items.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;

namespace Inventory.Core.Domain.VendorOrder.Commands
{
    public class AdjustVendorOrderItemQuantity : DomainCommand
    {
        public VendorOrderItem VendorOrderItem { get; set; }
    }
}
