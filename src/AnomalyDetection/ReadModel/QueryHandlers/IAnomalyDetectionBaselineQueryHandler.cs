namespace Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;

/// <summary>
/// Query handler interface for anomaly detection baseline data.
/// Use this for detection services to get baselines without writing queries directly.
/// </summary>
public interface IAnomalyDetectionBaselineQueryHandler
{
    /// <summary>
    /// Get baseline for specific inventory item at location
    /// </summary>
    Task<AnomalyDetectionBaseline> GetBaseline(
        string tenantCode,
        string locationFriendlyID,
        string inventoryItemFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all baselines for a location (for daily summary context)
    /// </summary>
    Task<IEnumerable<AnomalyDetectionBaseline>> GetBaselinesByLocation(
        string tenantCode,
        string locationFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all baselines for tenant (useful for recalculation jobs)
    /// </summary>
    Task<IEnumerable<AnomalyDetectionBaseline>> GetAllBaselinesForTenant(
        string tenantCode,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get baselines that haven't been updated since specified date
    /// (helps identify stale baselines needing refresh)
    /// </summary>
    Task<IEnumerable<AnomalyDetectionBaseline>> GetStaleBaselines(
        string tenantCode,
        DateTime olderThan,
        CancellationToken cancellationToken = default);
}
