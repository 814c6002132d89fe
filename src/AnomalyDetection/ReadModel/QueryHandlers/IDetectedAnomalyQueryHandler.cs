namespace Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;

/// <summary>
/// Query handler interface for detected anomaly data.
/// Use this for admin review tools and resolution logging.
/// </summary>
public interface IDetectedAnomalyQueryHandler
{
    /// <summary>
    /// Get anomaly by ID
    /// </summary>
    Task<DetectedAnomaly> GetByID(
        string tenantCode,
        Guid anomalyID,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all unresolved anomalies, ordered by severity and recency
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetUnresolvedAnomalies(
        string tenantCode,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get anomalies for specific location
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByLocation(
        string tenantCode,
        string locationFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get anomalies for specific inventory item by friendly ID (as shown on screens)
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByItemFriendlyID(
        string tenantCode,
        string inventoryItemFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get anomalies by severity level
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetAnomaliesBySeverity(
        string tenantCode,
        string severity, // "Low", "Medium", "High", or "Critical"
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get anomalies within a date range (for reporting)
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByDateRange(
        string tenantCode,
        DateTime fromDate,
        DateTime toDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get most recent high-severity anomalies (for dashboard)
    /// </summary>
    Task<IEnumerable<DetectedAnomaly>> GetRecentHighSeverityAnomalies(
        string tenantCode,
        int daysBack,
        CancellationToken cancellationToken = default);
}
