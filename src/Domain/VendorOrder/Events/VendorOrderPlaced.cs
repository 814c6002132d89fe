/*
 * Event marking the order placed, which also replaces its tied location.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.VendorOrder.Events
{
    public class VendorOrderPlaced : DomainEvent
    {
        public string TiedToLocationFriendlyID { get; set; }
    }
}
