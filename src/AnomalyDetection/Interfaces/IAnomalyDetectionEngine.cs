using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.AnomalyDetection.Model.Enums;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Central orchestrator for anomaly detection across the system.
/// Manages baseline initialization and coordinates detector execution.
/// </summary>
public interface IAnomalyDetectionEngine
{
    /// <summary>
    /// Initialize baselines for all historical data in a tenant.
    /// This is a long-running operation that should be executed once per tenant.
    /// </summary>
    Task InitializeBaselinesForTenant(string tenantCode, IProgress<string> progress, CancellationToken cancellationToken);
    
    /// <summary>
    /// Process recent events using established baselines to identify anomalies.
    /// This is the lightweight, frequent operation that runs on a schedule.
    /// </summary>
    Task<List<DetectedAnomaly>> ProcessTenantEvents(string tenantCode, CancellationToken cancellationToken);
    
    /// <summary>
    /// Analyze a specific inventory item for anomalies.
    /// Useful for on-demand analysis or testing.
    /// </summary>
    Task<List<DetectedAnomaly>> AnalyzeInventoryItem(
        string tenantCode, 
        string inventoryItemFriendlyID, 
        string locationFriendlyID,
        CancellationToken cancellationToken);
    
    /// <summary>
    /// Generate a report of detected anomalies for a tenant.
    /// </summary>
    Task<string> GenerateTenantReport(
        string tenantCode,
        DateTime startDate,
        DateTime endDate,
        ReportFormat format,
        CancellationToken cancellationToken);
}
