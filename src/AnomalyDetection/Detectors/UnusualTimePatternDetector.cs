/*
 * Flags final ItemCounted events whose hour of Created falls outside the baseline's set of typical
 * counting hours. DetectAnomalies returns an empty result when TimePatternStats is missing or
 * lists no hours; otherwise each off-hours count becomes its own DetectedAnomaly. Late-night hours
 * raise severity to High and confidence to 0.70, and other off-hours counts get Medium and 0.50.
 */
using System.Diagnostics;
using System.Text.Json;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Detectors;

/// <summary>
/// Detects counts performed outside typical hours for this tenant.
/// Only considers FINAL submission counts.
/// </summary>
public class UnusualTimePatternDetector : IAnomalyDetector
{
    public string DetectorName => "UnusualTimePatternDetector";
    
    public string Description => "Detects FINAL inventory counts performed outside typical hours";
    
    public bool RequiresBaseline => true;
    
    // Late night defined as 22:00-05:00 UTC
    private const int LateNightStartHour = 22;
    /// <summary>
    /// The bound is inclusive, so hours 22, 23 and 0 through 5 all count as late night.
    /// </summary>
    private const int EarlyMorningEndHour = 5;
    
    public async Task<AnomalyDetectionResult> DetectAnomalies(
        DetectionContext context,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        var result = new AnomalyDetectionResult
        {
            DetectorName = DetectorName
        };
        
        // Without any typical hours every count would be off-hours, so an empty list skips
        // detection instead.
        if (context.Baseline?.TimePatternStats == null || !context.Baseline.TimePatternStats.TypicalCountingHours.Any())
        {
            result.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(result);
        }
        
        var typicalHours = context.Baseline.TimePatternStats.TypicalCountingHours;
        
        // Check recent FINAL submission counting events
        foreach (var countEvent in context.RecentEvents.Where(e => 
                     e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount))
        {
            // Only the hour of Created is compared, taken as stored, with no time zone conversion.
            var countHour = countEvent.Created.Hour;
            var isTypicalHour = typicalHours.Contains(countHour);
            // isLateNight only changes severity, confidence and recommendation; a late-night hour
            // that is listed as typical is not flagged. With typical hours 8 to 17, a count at
            // 23:10 gives High and 0.70, and one at 19:30 gives Medium and 0.50.
            var isLateNight = countHour >= LateNightStartHour || countHour <= EarlyMorningEndHour;
            
            // Flag if counting occurred outside typical hours
            if (!isTypicalHour)
            {
                var severity = isLateNight ? "High" : "Medium";
                var confidence = isLateNight ? 0.70m : 0.50m;
                
                // TypicalHours is stored as a comma-joined string such as "8, 9, 10", while the
                // description formats the hours as 08:00, 09:00.
                var anomalyData = new Dictionary<string, object>
                {
                    ["CountHour"] = countHour,
                    ["TypicalHours"] = string.Join(", ", typicalHours),
                    ["IsLateNight"] = isLateNight,
                    ["UserID"] = countEvent.UserID
                };
                
                var anomaly = new DetectedAnomaly
                {
                    TenantCode = context.TenantCode,
                    LocationFriendlyID = context.LocationFriendlyID,
                    InventoryItemFriendlyID = context.InventoryItemFriendlyID,
                    AnomalyType = DetectorName,
                    Severity = severity,
                ConfidenceScore = confidence,
                Description = $"FINAL count performed at {countEvent.Created:HH:mm} UTC, outside typical hours: {string.Join(", ", typicalHours.Select(h => $"{h:D2}:00"))}",
                DetectionAlgorithm = DetectorName,
                    Status = "New",
                    OccurredAt = countEvent.Created,
                    ContextDataJSON = JsonSerializer.Serialize(new
                    {
                        Recommendation = isLateNight
                            ? "Late-night counting may indicate unauthorized access. Review security logs and user permissions."
                            : "Counting outside normal hours. Verify operational necessity and user authorization.",
                        Data = anomalyData
                    }),
                    RelatedEventsJSON = JsonSerializer.Serialize(new List<Guid> { countEvent.EventID })
                };
                
                // Counts are not grouped, so several off-hours counts yield one anomaly each.
                result.Anomalies.Add(anomaly);
            }
        }
        
        result.AnomalyDetected = result.Anomalies.Any();
        result.ExecutionTime = stopwatch.Elapsed;
        return await Task.FromResult(result);
    }
}
