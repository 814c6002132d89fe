/*
 * Describes when an item is usually counted. The two distributions map an integer hour or weekday
 * to an integer value, and they start empty.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class TimePatternStatistics
{
    public double AverageHoursBetweenCounts { get; set; }
    public double StdDevHoursBetweenCounts { get; set; }
    public Dictionary<int, int> HourOfDayDistribution { get; set; } = new();
    public Dictionary<int, int> DayOfWeekDistribution { get; set; } = new();
    public List<int> TypicalCountingHours { get; set; } = new();
}
