/*
 * One user's counting habits, kept in UserBehaviorStatistics.UserPatterns under a string key.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class UserCountingPattern
{
    public string UserID { get; set; }
    public int CountEvents { get; set; }
    public decimal AverageQuantityCounted { get; set; }
    public List<int> TypicalCountingHours { get; set; } = new();
}
