/*
 * Scores each final ItemCounted event that has a quantity against the baseline's quantity mean and
 * standard deviation, and flags counts whose z-score magnitude is 2 or more. DetectAnomalies
 * returns an empty result, with only its timing, when QuantityStats is missing, has fewer than
 * five samples, or has a zero deviation. Each flagged count becomes a DetectedAnomaly with a
 * severity taken from the z-score and a recommendation that depends on direction. Its confidence
 * rises linearly with the z-score.
 */
using System.Diagnostics;
using System.Text.Json;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Detectors;

/// <summary>
/// Detects statistically anomalous inventory counts using the Z-score method.
/// Only considers FINAL submission counts.
/// </summary>
public class StatisticalOutlierDetector : IAnomalyDetector
{
    public string DetectorName => "StatisticalOutlierDetector";
    
    public string Description => "Detects FINAL inventory counts that deviate significantly from historical patterns";
    
    public bool RequiresBaseline => true;
    
    // Detection thresholds
    private const decimal ZScoreThresholdModerate = 2.0m;
    /// <summary>
    /// A magnitude of 3 or more raises severity from Medium to High, while magnitudes from 2 up to
    /// 3 stay Medium.
    /// </summary>
    private const decimal ZScoreThresholdHigh = 3.0m;
    
    public async Task<AnomalyDetectionResult> DetectAnomalies(
        DetectionContext context,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        var result = new AnomalyDetectionResult
        {
            DetectorName = DetectorName
        };
        
        // A baseline with fewer than five samples is treated as too little history to judge.
        if (context.Baseline?.QuantityStats == null || context.Baseline.QuantityStats.SampleSize < 5)
        {
            result.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(result);
        }
        
        var stats = context.Baseline.QuantityStats;
        
        // Avoid division by zero
        if (stats.StandardDeviation == 0)
        {
            result.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(result);
        }
        
        // Calculate Z-scores for FINAL submission counts only
        var countedEvents = context.RecentEvents
            .Where(e => e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount && e.Quantity.HasValue)
            .ToList();
        
        // Events are not sorted here, so anomalies appear in the order RecentEvents yields them.
        foreach (var countEvent in countedEvents)
        {
            // For example, a mean of 50, a deviation of 10 and a count of 80 give z = 3, so the
            // count is flagged High. A count of 35 gives −1.5 and is skipped.
            decimal zScore = CalculateZScore(countEvent.Quantity!.Value, stats.Mean, stats.StandardDeviation);
            decimal absZScore = Math.Abs(zScore);
            
            // Flag if Z-score exceeds moderate threshold
            if (absZScore >= ZScoreThresholdModerate)
            {
                var anomalyData = new Dictionary<string, object>
                {
                    ["ZScore"] = zScore,
                    ["ActualQuantity"] = countEvent.Quantity.Value,
                    ["ExpectedMean"] = stats.Mean,
                    ["StandardDeviation"] = stats.StandardDeviation,
                    ["UserID"] = countEvent.UserID
                };
                
                var severity = absZScore >= ZScoreThresholdHigh ? "High" : "Medium";
                // A z-score of zero never passes the threshold, so "below" here only ever
                // describes negative scores.
                var direction = zScore > 0 ? "above" : "below";
                // Calculate percentage change relative to the expected mean
                var percentChange = Math.Abs((countEvent.Quantity.Value - stats.Mean) / stats.Mean * 100);
                
                var anomaly = new DetectedAnomaly
                {
                    TenantCode = context.TenantCode,
                    LocationFriendlyID = context.LocationFriendlyID,
                    InventoryItemFriendlyID = context.InventoryItemFriendlyID,
                    AnomalyType = DetectorName,
                    Severity = severity,
                    ConfidenceScore = CalculateConfidence(absZScore),
                    Description = $"FINAL count of {countEvent.Quantity.Value} is {percentChange:F1}% {direction} expected mean of {stats.Mean:F2} (z-score: {zScore:F2})",
                    DetectionAlgorithm = DetectorName,
                    Status = "New",
                    OccurredAt = countEvent.Created,
                    ContextDataJSON = JsonSerializer.Serialize(new
                    {
                        Recommendation = zScore > 0
                            ? "Verify if extra stock was received or if there's a counting error. Check recent receiving events."
                            : "Investigate potential waste, theft, unrecorded usage, or counting errors. Review recent consumption patterns.",
                        Data = anomalyData
                    }),
                    RelatedEventsJSON = JsonSerializer.Serialize(new List<Guid> { countEvent.EventID })
                };
                
                result.Anomalies.Add(anomaly);
            }
        }
        
        result.AnomalyDetected = result.Anomalies.Any();
        result.ExecutionTime = stopwatch.Elapsed;
        return await Task.FromResult(result);
    }
    
    private decimal CalculateZScore(decimal value, decimal mean, decimal stdDev)
    {
        // The result is signed: positive for counts above the mean and negative below it. The
        // caller's zero check keeps stdDev non-zero.
        return (value - mean) / stdDev;
    }
    
    private decimal CalculateConfidence(decimal absoluteZScore)
    {
        // Convert Z-score to confidence percentage (capped at 0.99)
        // Higher Z-scores = higher confidence in anomaly
        return Math.Min(0.99m, 0.50m + (absoluteZScore * 0.15m));
    }
}
