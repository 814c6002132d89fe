/*
 * Command carrying target quantities for several order items, each matched by name and unit
 * against the order's merged items.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using System.Collections.Generic;

namespace Inventory.Core.Domain.VendorOrder.Commands
{
    public class AdjustVendorOrderItemQuantities : DomainCommand
    {
        public ICollection<VendorOrderItem> ItemsWithQuantities { get; set; }
    }
}
