/*
 * Event that initializes a vendor order with its vendor, order date and tied location, and an
 * empty item store.
 */
using B3.CQRS.Core.Base;
using NodaTime;

namespace Inventory.Core.Domain.VendorOrder.Events
{
    public class VendorOrderCreated : DomainEvent
    {
        public string Vendor { get; set; }
        public LocalDate OrderDate { get; set; }
        public string TiedToLocationFriendlyID { get; set; }
    }
}
