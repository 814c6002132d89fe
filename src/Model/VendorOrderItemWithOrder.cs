/*
 * One ordered item flattened together with its order's vendor, location and date. OrderDate is a
 * NodaTime LocalDate, so it carries no time or zone.
 */
using NodaTime;

namespace Inventory.Core.Model
{
    public class VendorOrderItemWithOrder
    {
        public Guid _id { get; set; }
        public string Vendor { get; set; }
        public string LocationFriendlyID { get; set; }
        public LocalDate OrderDate { get; set; }
        public DateTime DateUpdated { get; set; }
        public string ItemKey { get; set; }
        public string ItemName { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
    }
}
