namespace Inventory.Core.Intelligence.Model;

/// <summary>
/// Data holder for a suggested par level and reorder point for one item at one location, with the
/// consumption figures and cost numbers behind it. Nothing here checks that the suggested values
/// are consistent with each other.
/// </summary>
public class ParLevelSuggestion
{
    public string InventoryItemFriendlyID { get; set; }
    public string ItemName { get; set; }
    public string LocationFriendlyID { get; set; }
    public string Unit { get; set; }
    public decimal CurrentParQuantity { get; set; }
    public decimal CurrentReorderPoint { get; set; }
    public decimal SuggestedParQuantity { get; set; }
    public decimal SuggestedReorderPoint { get; set; }
    public string PatternType { get; set; }
    public decimal AverageDailyConsumption { get; set; }
    public decimal ConsumptionStdDev { get; set; }
    public decimal ConsumptionTrend { get; set; }
    public decimal PatternConfidence { get; set; }
    public decimal EstimatedLeadTimeDays { get; set; }
    public decimal SafetyStockDays { get; set; }
    public int ReorderEventsLast90Days { get; set; }
    public int ManualParChangesLast90Days { get; set; }
    public int DaysAnalyzed { get; set; }
    public int CountsAnalyzed { get; set; }
    public decimal UnitCost { get; set; }
    public decimal ExcessInventoryUnits { get; set; }
    public decimal EstimatedMonthlySavings { get; set; }
    public decimal EstimatedAnnualSavings { get; set; }
}
