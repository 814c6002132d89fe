
/*
 * Bundles what the engine hands to the detectors for one item. The engine fills RecentEvents with
 * at most the 50 newest events and leaves CurrentEvent unset.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class DetectionContext
{
    public string TenantCode { get; set; }
    public string InventoryItemFriendlyID { get; set; }
    public string LocationFriendlyID { get; set; }
    public InventoryItemBaseline Baseline { get; set; }
    public List<InventoryEventWrapper> RecentEvents { get; set; } = new();
    public List<InventoryEventWrapper> AllHistoricalEvents { get; set; } = new();
    public InventoryEventWrapper CurrentEvent { get; set; }
}
