/*
 * Command asking a vendor order to record a requested quantity of an item, in a unit, for one
 * location.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.VendorOrder.Commands
{
    public class AddItemToVendorOrder : DomainCommand
    {
        public string Vendor { get; set; }
        public string ItemName { get; set; }
        public string LocationFriendlyID { get; set; }
        public decimal RequestedQuantity { get; set; }
        public string Unit { get; set; }
    }
}
