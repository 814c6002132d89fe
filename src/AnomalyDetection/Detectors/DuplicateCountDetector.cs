/*
 * Flags runs of three or more consecutive final ItemCounted events that have equal quantities and
 * neighbouring timestamps at most 60 seconds apart. DetectAnomalies filters context.RecentEvents,
 * orders them by Created, walks them once to build runs, and turns each qualifying run into a
 * DetectedAnomaly. Severity and confidence come from the run length. The result holds every
 * anomaly, a flag set when any exist, and the elapsed time. No baseline data is read.
 */
using System.Diagnostics;
using System.Text.Json;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Detectors;

/// <summary>
/// Detects when FINAL identical inventory counts are submitted too quickly within a short time window.
/// Signals potential double-submit issues or data quality problems.
/// Only considers FINAL submission counts.
/// </summary>
public class DuplicateCountDetector : IAnomalyDetector
{
    public string DetectorName => "DuplicateCountDetector";
    
    public string Description => "Detects identical consecutive FINAL inventory counts within a short time window";
    
    public bool RequiresBaseline => false; // Doesn't need historical baseline
    
    // Detection thresholds
    private const int MaxSecondsForDuplicate = 60; // Within 1 minute
    /// <summary>
    /// Runs shorter than this are dropped. The same value also triggers the early exit when fewer
    /// events exist than one run would need.
    /// </summary>
    private const int MinDuplicatesForAnomaly = 3;
    
    public async Task<AnomalyDetectionResult> DetectAnomalies(
        DetectionContext context,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        var anomalyResult = new AnomalyDetectionResult
        {
            DetectorName = DetectorName
        };
        
        // Get all FINAL ItemCounted events sorted by date
        var countEvents = context.RecentEvents
            .Where(e => e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount)
            .OrderBy(e => e.Created)
            .ToList();
        
        // With fewer than three final counts no run can qualify, so the result returns empty with
        // only its timing set.
        if (countEvents.Count < MinDuplicatesForAnomaly)
        {
            anomalyResult.ExecutionTime = stopwatch.Elapsed;
            return await Task.FromResult(anomalyResult);
        }
        
        // Find sequences of duplicate FINAL counts
        var duplicateSequences = new List<List<InventoryEventWrapper>>();
        // Seeding the run with the first event lets the loop compare each later event with its
        // predecessor. The check above guarantees countEvents is not empty here.
        var currentSequence = new List<InventoryEventWrapper> { countEvents[0] };
        
        for (int i = 1; i < countEvents.Count; i++)
        {
            var current = countEvents[i];
            var previous = countEvents[i - 1];
            
            // Check if quantity is identical and within time window
            var timeDiff = (current.Created - previous.Created).TotalSeconds;
            
            // The 60-second window is measured between neighbours, not from the start of the run.
            // Equal counts at 0, 50, 100 and 150 seconds form one run of four spanning 150
            // seconds.
            if (current.Quantity == previous.Quantity && timeDiff <= MaxSecondsForDuplicate)
            {
                currentSequence.Add(current);
            }
            else
            {
                if (currentSequence.Count >= MinDuplicatesForAnomaly)
                {
                    // The finished run is stored as its own list before currentSequence starts
                    // over.
                    duplicateSequences.Add(new List<InventoryEventWrapper>(currentSequence));
                }
                // The event that broke the run starts the next one, so it can still head a later
                // duplicate run.
                currentSequence = new List<InventoryEventWrapper> { current };
            }
        }
        
        // Don't forget the last sequence
        if (currentSequence.Count >= MinDuplicatesForAnomaly)
        {
            // The loop stores a run only when a later event breaks it, so a run that reaches the
            // last event is stored here.
            duplicateSequences.Add(currentSequence);
        }
        
        // Create anomaly records for each duplicate sequence
        foreach (var sequence in duplicateSequences)
        {
            // TimeWindowSeconds spans the first to the last event of the run. Quantity and UserID
            // are both taken from the first event.
            var anomalyData = new Dictionary<string, object>
            {
                ["DuplicateCount"] = sequence.Count,
                ["Quantity"] = sequence[0].Quantity,
                ["TimeWindowSeconds"] = (sequence.Last().Created - sequence.First().Created).TotalSeconds,
                ["UserID"] = sequence[0].UserID
            };
            
            var anomaly = new DetectedAnomaly
            {
                TenantCode = context.TenantCode,
                LocationFriendlyID = context.LocationFriendlyID,
                InventoryItemFriendlyID = context.InventoryItemFriendlyID,
                AnomalyType = DetectorName,
                Severity = DetermineSeverity(sequence.Count),
                ConfidenceScore = CalculateConfidence(sequence.Count),
                Description = $"{sequence.Count} identical consecutive FINAL counts of {sequence[0].Quantity} within {(sequence.Last().Created - sequence.First().Created).TotalSeconds:F1} seconds",
                DetectionAlgorithm = DetectorName,
                Status = "New",
                OccurredAt = sequence.Last().Created, // Use the last occurrence
                ContextDataJSON = JsonSerializer.Serialize(new
                {
                    Recommendation = "Review counting process. This may indicate a system issue (double-submit bug), data entry error, or user training need. Check mobile app behavior.",
                    Data = anomalyData
                }),
                RelatedEventsJSON = JsonSerializer.Serialize(sequence.Select(e => e.EventID).ToList())
            };
            
            anomalyResult.Anomalies.Add(anomaly);
        }
        
        anomalyResult.AnomalyDetected = anomalyResult.Anomalies.Any();
        anomalyResult.ExecutionTime = stopwatch.Elapsed;
        return await Task.FromResult(anomalyResult);
    }
    
    private string DetermineSeverity(int duplicateCount)
    {
        // Run length maps to severity: 3 gives Medium, 4 gives High, and 5 or more gives Critical.
        if (duplicateCount >= 5) return "Critical";
        if (duplicateCount >= 4) return "High";
        return "Medium";
    }
    
    private decimal CalculateConfidence(int duplicateCount)
    {
        // Confidence that this is a genuine anomaly increases with duplicate count
        decimal baseConfidence = 0.50m; // Base 50% confidence
        decimal confidenceBonus = duplicateCount * 0.10m; // +10% per duplicate
        // Three duplicates give 0.50 + 0.30 = 0.80 and four give 0.90. Five or more reach the 0.95
        // cap, so the lowest confidence reported is 0.80.
        return Math.Min(0.95m, baseConfidence + confidenceBonus);
    }
}
