/*
 * Carries one detector's outcome: whether it found anomalies, the anomalies themselves, the
 * detector's name and how long it ran.
 */
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Model.Detection;
 
public class AnomalyDetectionResult
{
    public bool AnomalyDetected { get; set; }
    public List<DetectedAnomaly> Anomalies { get; set; } = new();
    public string DetectorName { get; set; }
    public TimeSpan ExecutionTime { get; set; }
}
