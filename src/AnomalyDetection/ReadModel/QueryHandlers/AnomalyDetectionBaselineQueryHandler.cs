/*
 * Reads stored baselines for one tenant. Each method first fetches that tenant's repository from
 * the shared repository cache and then runs a single lookup on it. The engine calls GetBaseline
 * for each item and uses GetAllBaselinesForTenant to choose which items to process.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.AnomalyDetection.Model;
 

namespace Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;

public class AnomalyDetectionBaselineQueryHandler : IAnomalyDetectionBaselineQueryHandler
{
    private readonly IEntityRepositoryCache<AnomalyDetectionBaseline, Guid> _repositoryCache;

    public AnomalyDetectionBaselineQueryHandler(
        IEntityRepositoryCache<AnomalyDetectionBaseline, Guid> repositoryCache)
    {
        _repositoryCache = repositoryCache;
    }

    public async Task<AnomalyDetectionBaseline> GetBaseline(string tenantCode, string locationFriendlyID, string inventoryItemFriendlyID, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetByFriendlyID(inventoryItemFriendlyID);
    }

    public async Task<IEnumerable<AnomalyDetectionBaseline>?> GetBaselinesByLocation(string tenantCode, string locationFriendlyID, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetBy("LocationFriendlyID", locationFriendlyID, false);
    }

    public async Task<IEnumerable<AnomalyDetectionBaseline>?> GetAllBaselinesForTenant(string tenantCode, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        return await repository.GetAll();
    }

    public async Task<IEnumerable<AnomalyDetectionBaseline>?> GetStaleBaselines(string tenantCode, DateTime olderThan, CancellationToken cancellationToken = default)
    {
        var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
        var allBaselines = await repository.GetAll();

        // Every baseline for the tenant is loaded and then filtered in memory. A baseline is stale
        // when its LastCountDate is strictly earlier than olderThan, so a baseline dated exactly
        // at the cutoff is not returned.
        return allBaselines.Where(b => b.LastCountDate < olderThan).ToList();
    }
}
