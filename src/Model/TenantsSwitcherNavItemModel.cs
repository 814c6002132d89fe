/*
 * Holds the current tenant code and the available tenant codes, whose list starts empty, not null.
 */
namespace Inventory.Core.Model
{
    public class TenantsSwitcherNavItemModel
    {
        public string CurrentTenantCode { get; set; }
        public IEnumerable<string> AvailableTenants { get; set; } = new List<string>();
    }
}
