/*
 * Compares adjacent pairs of final ItemCounted events, newest first, and flags a pair when the
 * quantity falls by half or more. A pair is also flagged when a positive fall exceeds twice the
 * consumption that the baseline's average daily rate predicts for the elapsed time.
 * DetectAnomalies needs context.Baseline.ConsumptionStats and at least two counts with a quantity;
 * otherwise it returns an empty result with only its timing. Each flagged pair becomes a
 * DetectedAnomaly whose severity and confidence are computed from the drop, and the result records
 * whether any were found.
 */
using System.Diagnostics;
using System.Text.Json;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Detectors;

/// <summary>
/// Detects significant inventory drops between consecutive FINAL counts that exceed expected usage.
/// Only considers FINAL submission counts.
/// </summary>
public class InventoryDropDetector : IAnomalyDetector
{
    public string DetectorName => "InventoryDropDetector";
    
    public string Description => "Detects sudden large drops in inventory quantity between FINAL counts";
    
    public bool RequiresBaseline => true;
    
    // Threshold settings
    private const decimal DropThresholdPercentage = 0.5m; // Alert on >50% drop
    
    public async Task<AnomalyDetectionResult> DetectAnomalies(
        DetectionContext context,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        var result = new AnomalyDetectionResult
        {
            DetectorName = DetectorName
        };
        
        if (context.Baseline?.ConsumptionStats == null)
        {
            result.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(result);
        }
        
        // Get FINAL ItemCounted events in chronological order
        var countEvents = context.RecentEvents
            .Where(e => e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount && e.Quantity.HasValue)
            .OrderBy(e => e.Created)
            .ToList();
        
        // A drop needs two counts. The filter above keeps only events with a quantity, so the
        // Value reads below always have a value.
        if (countEvents.Count < 2)
        {
            result.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(result);
        }
        
        // Look at consecutive FINAL count pairs for significant drops
        for (int i = 1; i < Math.Min(countEvents.Count, 20); i++)
        {
            // Pairs are walked backwards from the newest: i = 1 pairs the last two events, i = 2
            // the two before them, and so on. The cap of 20 limits the loop to the 19 most recent
            // pairs.
            var previous = countEvents[countEvents.Count - i - 1];
            var current = countEvents[countEvents.Count - i];
            
            if (previous.Quantity == 0) continue; // Avoid division by zero
            
            var dropAmount = previous.Quantity!.Value - current.Quantity!.Value;
            // The drop is a fraction of the earlier count: 20 falling to 8 gives a dropAmount of
            // 12 and a fraction of 0.6. A rise gives negative values, which never reach the
            // threshold.
            var dropPercentage = dropAmount / previous.Quantity.Value;
            
            // Calculate expected drop based on consumption rate and time elapsed
            var hoursElapsed = (current.Created - previous.Created).TotalHours;
            // The baseline's average daily consumption is scaled by the days between the two
            // counts. For example, 4 per day over 36 hours gives 4 × 1.5 = 6.
            var expectedDrop = context.Baseline.ConsumptionStats.AverageDailyConsumption * (decimal)(hoursElapsed / 24.0);
            
            // Check for anomalies - focus on drops that significantly exceed expected consumption
            var exceedsExpectedDrop = dropAmount > expectedDrop * 2;
            
            // Only flag if the percentage drop is high OR the drop amount seriously exceeds expectations
            if (dropPercentage >= DropThresholdPercentage || (dropAmount > 0 && exceedsExpectedDrop))
            {
                // A pair lands here when the fraction reaches 0.5, or when stock really fell by
                // more than twice the expected drop. The dropAmount > 0 guard keeps unchanged or
                // rising counts from passing the second test.
                var anomalyData = new Dictionary<string, object>
                {
                    ["PreviousQuantity"] = previous.Quantity.Value,
                    ["CurrentQuantity"] = current.Quantity.Value,
                    ["DropAmount"] = dropAmount,
                    ["DropPercentage"] = dropPercentage,
                    ["HoursBetweenCounts"] = hoursElapsed,
                    ["ExpectedDrop"] = expectedDrop,
                    ["UserID"] = current.UserID
                };
                
                var anomaly = new DetectedAnomaly
                {
                    TenantCode = context.TenantCode,
                    LocationFriendlyID = context.LocationFriendlyID,
                    InventoryItemFriendlyID = context.InventoryItemFriendlyID,
                    AnomalyType = DetectorName,
                    Severity = DetermineSeverity(dropPercentage, dropAmount),
                    ConfidenceScore = CalculateConfidence(dropPercentage, dropAmount, expectedDrop),
                    Description = $"Inventory dropped by {dropAmount:F2} ({dropPercentage:P0}) from {previous.Quantity:F2} to {current.Quantity:F2} in {hoursElapsed:F1} hours between FINAL counts",
                    DetectionAlgorithm = DetectorName,
                    Status = "New",
                    OccurredAt = current.Created,
                    ContextDataJSON = JsonSerializer.Serialize(new
                    {
                        Recommendation = "Investigate potential theft, waste, spillage, or uncounted distribution. Review security footage and staff activity during this period.",
                        Data = anomalyData
                    }),
                    RelatedEventsJSON = JsonSerializer.Serialize(new List<Guid> { previous.EventID, current.EventID })
                };
                
                result.Anomalies.Add(anomaly);
            }
        }
        
        result.AnomalyDetected = result.Anomalies.Any();
        result.ExecutionTime = stopwatch.Elapsed;
        return await Task.FromResult(result);
    }
    
    private string DetermineSeverity(decimal dropPercentage, decimal dropAmount)
    {
        // Either test is enough on its own. A fall of 10 units or more is Critical even when it is
        // a small share of stock, such as 100 falling to 90.
        if (dropPercentage >= 0.8m || dropAmount >= 10m) return "Critical";
        if (dropPercentage >= 0.65m || dropAmount >= 5m) return "High";
        return "Medium";
    }
    
    private decimal CalculateConfidence(decimal dropPercentage, decimal dropAmount, decimal expectedDrop)
    {
        // Higher score for larger drops relative to expected consumption
        decimal percentageScore = Math.Min(1.0m, dropPercentage);
        // amountScore measures the excess over expectation in units of three times the expected
        // drop, capped at 1. It goes negative when the drop is below expectation, and it is fixed
        // at 0.50 when the expected drop is not positive.
        decimal amountScore = expectedDrop > 0 
            ? Math.Min(1.0m, (dropAmount - expectedDrop) / (expectedDrop * 3))
            : 0.50m;
        
        // The weighting is 60/40. For example, 20 falling to 8 with an expected drop of 6 gives
        // 0.6 × 0.6 + (6 / 18) × 0.4 ≈ 0.36 + 0.13 = 0.49.
        return (percentageScore * 0.6m) + (amountScore * 0.4m);
    }
}
