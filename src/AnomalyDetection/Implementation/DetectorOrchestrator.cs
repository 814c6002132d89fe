using B3.Common.Logging;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Implementation
{
    /// <summary>
    /// Orchestrates execution of multiple anomaly detectors.
    /// </summary>
    public class DetectorOrchestrator : IDetectorOrchestrator
    {
        private readonly IErrorLogger _errorLogger;
        private readonly List<IAnomalyDetector> _detectors;

        /// <summary>
        /// Initializes a new instance of the DetectorOrchestrator.
        /// </summary>
        /// <param name="errorLogger">Error logger for tracking errors and system events.</param>
        public DetectorOrchestrator(IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
            _detectors = new List<IAnomalyDetector>();
        }

        /// <summary>
        /// Registers a detector with the orchestrator.
        /// </summary>
        /// <param name="detector">The detector to register.</param>
        public void RegisterDetector(IAnomalyDetector detector)
        {
            if (detector == null)
            {
                throw new ArgumentNullException(nameof(detector));
            }

            // Detectors are keyed by name, so a second detector with the same name is dropped with
            // a warning, even if it is a different type.
            if (_detectors.Any(d => d.DetectorName == detector.DetectorName))
            {
                _errorLogger.AddWarningToErrorLog(
                    $"Detector '{detector.DetectorName}' is already registered. Skipping duplicate registration.",
                    LogMetaData.Create("AnomalyDetection", "DetectorOrchestrator"));
                return;
            }

            _detectors.Add(detector);
            _errorLogger.AddToSystemLog(
                $"Registered anomaly detector: {detector.DetectorName}",
                LogMetaData.Create("AnomalyDetection", "DetectorOrchestrator"));
        }

        /// <summary>
        /// Gets all registered detectors.
        /// </summary>
        /// <returns>Read-only list of registered detectors.</returns>
        public IReadOnlyList<IAnomalyDetector> GetDetectors()
        {
            // This returns a read-only view of the live list, so later registrations show up in
            // it.
            return _detectors.AsReadOnly();
        }

        /// <summary>
        /// Runs all registered detectors on the provided context.
        /// </summary>
        /// <param name="context">Detection context containing event, item, and baseline.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Combined list of all detected anomalies.</returns>
        public async Task<List<DetectedAnomaly>> RunAllDetectors(
            DetectionContext context,
            CancellationToken cancellationToken)
        {
            var allAnomalies = new List<DetectedAnomaly>();

            // A null context gives an empty list instead of throwing. The tenant in the log is
            // always "UNKNOWN" here.
            if (context == null)
            {
                _errorLogger.AddWarningToErrorLog(
                    "DetectionContext is null. Cannot run detectors.",
                    LogMetaData.Create(context?.TenantCode ?? "UNKNOWN", "DetectorOrchestrator"));
                return allAnomalies;
            }

            var hasBaseline = context.Baseline != null;

            // Detectors run one at a time in registration order, and results are appended in that
            // order.
            foreach (var detector in _detectors)
            {
                // On cancellation, the anomalies already found are returned, not discarded, and no
                // exception is thrown.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Skip baseline-dependent detectors if no baseline available
                if (detector.RequiresBaseline && !hasBaseline)
                {
                    _errorLogger.AddToSystemLog(
                        $"Skipping detector '{detector.DetectorName}' - requires baseline but none available for item {context.InventoryItemFriendlyID}",
                        LogMetaData.Create(context.TenantCode, detector.DetectorName));
                    continue;
                }

                try
                {
                    var result = await detector.DetectAnomalies(context, cancellationToken);

                    // Anomalies are only kept when the detector both sets the flag and returns a
                    // non-empty list. A list returned with the flag unset is ignored.
                    if (result.AnomalyDetected && result.Anomalies.Any())
                    {
                        allAnomalies.AddRange(result.Anomalies);
                        _errorLogger.AddToSystemLog(
                            $"Detector '{detector.DetectorName}' found {result.Anomalies.Count} anomalies in {result.ExecutionTime.TotalMilliseconds:F2}ms",
                            LogMetaData.Create(context.TenantCode, detector.DetectorName));
                    }
                }
                catch (Exception ex)
                {
                    // Every exception is logged and swallowed, including cancellation thrown from
                    // inside a detector. One failing detector never stops the rest or reaches the
                    // caller.
                    _errorLogger.AddToErrorLog(
                        ex,
                        $"Error executing detector '{detector.DetectorName}' for item {context.InventoryItemFriendlyID}",
                        LogMetaData.Create(context.TenantCode, detector.DetectorName));
                    // Continue with other detectors even if one fails
                }
            }

            return allAnomalies;
        }
    }
}
