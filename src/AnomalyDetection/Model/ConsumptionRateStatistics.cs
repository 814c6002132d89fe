/*
 * Holds an item's consumption figures for a baseline; they are stored as JSON in the entity's
 * ConsumptionStatsJSON column.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class ConsumptionRateStatistics
{
    public decimal AverageDailyConsumption { get; set; }
    public decimal StdDevDailyConsumption { get; set; }
    public decimal AverageConsumptionVelocity { get; set; }
    public int TotalReorderEvents { get; set; }
    public double AverageDaysBetweenReorders { get; set; }
}
