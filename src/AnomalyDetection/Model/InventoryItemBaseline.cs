/*
 * Holds an item's learned statistics at one location, in the form the detectors read through
 * DetectionContext.Baseline. The engine gets it from the calculator or rebuilds it from a stored
 * entity. The constructor gives every instance a new random ID and a UTC LastUpdated stamp,
 * including each instance rebuilt from storage.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class InventoryItemBaseline
{
    public Guid ID { get; set; }
    public string TenantCode { get; set; }
    public Guid InventoryItemID { get; set; }
    public string InventoryItemFriendlyID { get; set; }
    public string LocationFriendlyID { get; set; }

    public QuantityStatistics QuantityStats { get; set; }
    public TimePatternStatistics TimePatternStats { get; set; }
    public ConsumptionRateStatistics ConsumptionStats { get; set; }
    public UserBehaviorStatistics UserBehaviorStats { get; set; }

    public DateTime FirstEventDate { get; set; }
    public DateTime LastEventDate { get; set; }
    public int TotalEventCount { get; set; }
    public DateTime LastUpdated { get; set; }

    public InventoryItemBaseline()
    {
        ID = Guid.NewGuid();
        LastUpdated = DateTime.UtcNow;
    }
}
