/*
 * Event recording one item request for a location; applying it stores the item there, replacing an
 * earlier one with the same name and unit.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using Newtonsoft.Json;

namespace Inventory.Core.Domain.VendorOrder.Events
{
    public class NewItemAddedToVendorOrder : DomainEvent
    {
        public string Vendor { get; set; }
        public string ItemName { get; set; }
        public decimal RequestedQuantity { get; set; }
        public string LocationFriendlyID { get; set; }
        public string Unit { get; set; }
    }
}
