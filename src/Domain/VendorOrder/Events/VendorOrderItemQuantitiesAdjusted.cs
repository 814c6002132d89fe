/*
 * Event holding target quantities for several items; applying it stores each one's difference from
 * the merged quantity.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using System.Collections.Generic;

namespace Inventory.Core.Domain.VendorOrder.Events
{
    public class VendorOrderItemQuantitiesAdjusted : DomainEvent
    {
        public List<VendorOrderItem> Items { get; set; }
    }
}
