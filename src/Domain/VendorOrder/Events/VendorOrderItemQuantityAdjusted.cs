/*
 * Event holding one item's target quantity; applying it stores the difference for that item.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;

namespace Inventory.Core.Domain.VendorOrder.Events
{
    public class VendorOrderItemQuantityAdjusted : DomainEvent
    {
        public VendorOrderItem Item { get; set; }
    }
}
