/*
 * Reads saved anomalies for one tenant. Each method gets the tenant's repository from the shared
 * cache and runs one filtered query on it. Single-field methods match one column against a value,
 * while the multi-value methods pass field and value pairs joined with OR, sometimes with a date
 * range on OccurredAt as well. The engine's report path calls GetAnomaliesByDateRange.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.AnomalyDetection.Model;
 

namespace Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;

public class DetectedAnomalyQueryHandler : IDetectedAnomalyQueryHandler
{
    private readonly IEntityRepositoryCache<DetectedAnomaly, Guid> _repositoryCache;

    public DetectedAnomalyQueryHandler(
        IEntityRepositoryCache<DetectedAnomaly, Guid> repositoryCache)
    {
        _repositoryCache = repositoryCache;
    }

    public async Task<DetectedAnomaly> GetByID(string tenantCode, Guid anomalyID, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetByID(anomalyID);
    }

    public async Task<IEnumerable<DetectedAnomaly>> GetUnresolvedAnomalies(string tenantCode, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        // Unresolved means Status is New or InProgress. Both pairs name the same field, so the OR
        // join is what lets a row match either status.
        return await repository.GetBy(
            new[]
            {
                new Tuple<string, object>("Status", "New"),
                new Tuple<string, object>("Status", "InProgress")
            },
            "OR");
    }

    public async Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByLocation(string tenantCode, string locationFriendlyID, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetBy("LocationFriendlyID", locationFriendlyID, false);
    }

    public async Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByItemFriendlyID(string tenantCode, string inventoryItemFriendlyID, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetBy("InventoryItemFriendlyID", inventoryItemFriendlyID, false);
    }

    public async Task<IEnumerable<DetectedAnomaly>?> GetAnomaliesBySeverity(string tenantCode, string severity, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetBy("Severity", severity, false);
    }

    public async Task<IEnumerable<DetectedAnomaly>> GetAnomaliesByDateRange(string tenantCode, DateTime fromDate, DateTime toDate, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        // The range applies to the OccurredAt column, the same field
        // GetRecentHighSeverityAnomalies filters and sorts on.
        return await repository.GetBy(fromDate, toDate, "OccurredAt");
    }

    public async Task<IEnumerable<DetectedAnomaly>> GetRecentHighSeverityAnomalies(string tenantCode,int daysBack, CancellationToken cancellationToken = default)
    {
        // The window ends now and starts daysBack days earlier, in UTC; for example, daysBack 7
        // covers the last seven days. A negative value puts the start after the end.
        var fromDate = DateTime.UtcNow.AddDays(-daysBack);
        var toDate = DateTime.UtcNow;

        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        // Severity must be High or Critical, joined with OR like the status query, and the window
        // applies to OccurredAt.
        var anomalies = await repository.GetBy(
            new[]
            {
                new Tuple<string, object>("Severity", "High"),
                new Tuple<string, object>("Severity", "Critical")
            },
            fromDate,
            toDate,
            "OccurredAt",
            "OR");

        // Results are sorted newest first in memory. OrderByDescending is deferred, so the sort
        // runs when the caller enumerates the sequence.
        return anomalies.OrderByDescending(a => a.OccurredAt);

    }
}
