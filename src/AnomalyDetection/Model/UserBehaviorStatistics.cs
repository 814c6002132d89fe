/*
 * Summarises who counts an item; when the engine rebuilds a stored baseline, it supplies an empty
 * instance.
 */
namespace Inventory.Core.AnomalyDetection.Model;


public class UserBehaviorStatistics
{
    public string PrimaryCountingUser { get; set; }
    public int UniqueUserCount { get; set; }
    public Dictionary<string, UserCountingPattern> UserPatterns { get; set; } = new();
}
