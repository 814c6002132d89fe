/*
 * Command that starts a vendor order for a vendor, an order date and a tied location.
 */
using B3.CQRS.Core.Base;
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.Commands
{
    public class CreateVendorOrder : DomainCommand
    {
        public string Vendor { get; set; }
        public LocalDate OrderDate { get; set; }
        public string TiedToLocationFriendlyID { get; set; }
    }
}
