/*
 * Vendor order states; Unknown, the first member, is the enum's default value.
 */
namespace Inventory.Core.Domain.VendorOrder.Model;

public enum OrderStatus
{
    Unknown,
    New,
    Active,
    Placed
}
