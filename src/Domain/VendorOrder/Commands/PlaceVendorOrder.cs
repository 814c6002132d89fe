/*
 * Command marking a vendor order as placed and setting its tied location.
 */
using B3.CQRS.Core.Base;
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.Commands
{
    public class PlaceVendorOrder : DomainCommand
    {
        public string TiedToLocationFriendlyID { get; set; }
    }
}
