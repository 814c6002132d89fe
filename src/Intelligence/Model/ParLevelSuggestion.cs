namespace Inventory.Core.Intelligence.Model;

/// <summary>
/// Data holder for a suggested par level and reorder point for one item at one location, with the
/// consumption figures and cost numbers behind it. Nothing here checks that the suggested values
/// are consistent with each other.
/// </summary>
public partial class ParLevelSuggestion
{
    /// <summary>
    /// References InventoryItemType.FriendlyID
    /// </summary>
    public string InventoryItemFriendlyID { get; set; }
    public string ItemName { get; set; }
    /// <summary>
    /// References LocationRecord.FriendlyID
    /// </summary>
    public string LocationFriendlyID { get; set; }
    /// <summary>
    /// Unit of measurement for these quantities (e.g. "case", "bottle", "lb").
    /// </summary>
    public string Unit { get; set; }
    /// <summary>
    /// Current configured par quantity - what's in the system now.
    /// </summary>
    public decimal CurrentParQuantity { get; set; }
    /// <summary>
    /// Current configured reorder point - what's in the system now.
    /// </summary>
    public decimal CurrentReorderPoint { get; set; }
    /// <summary>
    /// Recommended par quantity based on actual consumption patterns.
    /// </summary>
    public decimal SuggestedParQuantity { get; set; }
    /// <summary>
    /// Recommended reorder point - the count level at which a reorder should be triggered.
    /// </summary>
    public decimal SuggestedReorderPoint { get; set; }
    public string PatternType { get; set; }
    /// <summary>
    /// These fields copy the profile at the time of calculation and do not follow later
    /// recalculations.
    /// </summary>
    public decimal AverageDailyConsumption { get; set; }
    public decimal ConsumptionStdDev { get; set; }
    public decimal ConsumptionTrend { get; set; }
    public decimal PatternConfidence { get; set; }
    public decimal EstimatedLeadTimeDays { get; set; }
    /// <summary>
    /// Estimated days of safety stock to maintain beyond average lead time.
    /// </summary>
    public decimal SafetyStockDays { get; set; }
    public int ReorderEventsLast90Days { get; set; }
    public int ManualParChangesLast90Days { get; set; }
    public int DaysAnalyzed { get; set; }
    public int CountsAnalyzed { get; set; }
    /// <summary>
    /// Unit cost of this item in this location (C/U from Rebasing).
    /// </summary>
    public decimal UnitCost { get; set; }
    /// <summary>
    /// Estimated excess inventory in units (current par - suggested par, if positive).
    /// </summary>
    public decimal ExcessInventoryUnits { get; set; }
    /// <summary>
    /// Estimated monthly cost savings if suggestion is accepted (excess units * unit cost).
    /// </summary>
    public decimal EstimatedMonthlySavings { get; set; }
    /// <summary>
    /// Estimated annual cost savings (monthly * 12).
    /// </summary>
    public decimal EstimatedAnnualSavings { get; set; }
}
