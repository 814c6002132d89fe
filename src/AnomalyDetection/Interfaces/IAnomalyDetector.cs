using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Base interface for individual anomaly detectors
/// Each detector implements one specific pattern (duplicate executions, unexpected stock, etc.)
/// </summary>
public interface IAnomalyDetector
{
    /// <summary>
    /// Unique name identifying this detector (e.g., "DuplicateExecutionDetector")
    /// </summary>
    string DetectorName { get; }

    /// <summary>
    /// Human-readable description of what this detector looks for
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Scan for anomalies based on provided context
    /// </summary>
    /// <param name="context">Detection context containing events and baselines</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Detection result with list of anomalies found</returns>
    Task<AnomalyDetectionResult> DetectAnomalies(
        DetectionContext context,
        CancellationToken cancellationToken);

    /// <summary>
    /// Whether this detector requires baseline data to function
    /// </summary>
    bool RequiresBaseline { get; }
}
