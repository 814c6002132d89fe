using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Orchestrates execution of anomaly detectors and persists results
/// </summary>
public interface IDetectorOrchestrator
{
    /// <summary>
    /// Run all registered detectors and save any detected anomalies
    /// </summary>
    /// <param name="context">Detection context</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of detected anomalies that were saved</returns>
    Task<List<DetectedAnomaly>> RunAllDetectors(DetectionContext context, CancellationToken cancellationToken);

    /// <summary>
    /// Register a detector for execution
    /// </summary>
    /// <param name="detector">Detector to register</param>
    void RegisterDetector(IAnomalyDetector detector);

    /// <summary>
    /// Get all registered detectors
    /// </summary>
    IReadOnlyList<IAnomalyDetector> GetDetectors();
}
