/*
 * Read-only lookups of consumption profiles for one tenant. Each method first asks the repository
 * cache for that tenant's repository, then loads profiles by item friendly ID, by location, or all
 * of them. GetProfilesNeedingParReview adds an in-memory filter on top. That filter keeps profiles
 * with usable data and some sign of par trouble, and sorts them by the size of their estimated
 * annual savings.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.Intelligence.Interfaces;
using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.ReadModel
{
    public class ConsumptionProfileQueryHandler : IConsumptionProfileQueryHandler
    {
        private readonly IEntityRepositoryCache<ConsumptionProfile, Guid> _repositoryCache;

        public ConsumptionProfileQueryHandler(IEntityRepositoryCache<ConsumptionProfile, Guid> repositoryCache)
        {
            _repositoryCache = repositoryCache;
        }

        public async Task<ConsumptionProfile?> GetProfile(string tenantCode, string inventoryItemFriendlyID, CancellationToken cancellationToken = default)
        {
            var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
            return await repository.GetByFriendlyID(inventoryItemFriendlyID, true);
        }

        public async Task<IEnumerable<ConsumptionProfile>> GetProfilesByLocation(string tenantCode, string locationFriendlyID, CancellationToken cancellationToken = default)
        {
            var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
            return await repository.GetBy("LocationFriendlyID", locationFriendlyID, false);
        }

        public async Task<IEnumerable<ConsumptionProfile>> GetAllProfilesForTenant(string tenantCode, CancellationToken cancellationToken = default)
        {
            var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
            return await repository.GetAll();
        }

        public async Task<IEnumerable<ConsumptionProfile>> GetProfilesNeedingParReview(string tenantCode, string? locationFriendlyID = null, CancellationToken cancellationToken = default)
        {
            var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
            // A null or empty location loads every profile for the tenant, and all filtering
            // happens in memory afterwards, so the whole set is read first.
            var profiles = !string.IsNullOrEmpty(locationFriendlyID)
                ? await repository.GetBy("LocationFriendlyID", locationFriendlyID, false)
                : await repository.GetAll();

            // Filter to items where computed par differs notably from current par
            return profiles
                .Where(p => p.PatternType != "Insufficient" && p.CountsAnalyzed >= 5)
                .Where(p =>
                {
                    // Flag if there's meaningful variance in the historical data
                    if (p.ReorderEventsLast90Days >= 6) return true; // High variance in triggers
                    // The checks run in order and the first one that is true keeps the profile;
                    // profiles marked "Insufficient" or with fewer than five counts were already
                    // dropped and never reach them.
                    if (p.ManualParChangesLast90Days >= 2) return true; // Lots of manual tweaking
                    
                    // Flag if computed optimal is significantly different from current
                    if (p.ComputedOptimalPar > 0)
                    {
                        // Example: a current par of 10 against a computed par of 8 gives 2 / 8 =
                        // 0.25, which is not flagged, while a current par of 11 gives 3 / 8 =
                        // 0.375, which is flagged. Math.Max(1, ...) keeps the divisor at least 1,
                        // so a computed par below one cannot inflate the ratio.
                        var parVariance = Math.Abs(p.CurrentParQuantity - p.ComputedOptimalPar) / 
                            Math.Max(1, p.ComputedOptimalPar);
                        
                        if (parVariance > 0.25m) return true; // More than 25% off
                    }
                    
                    // Flag estimated savings opportunity (items that never hit trigger point)
                    return p.ReorderEventsLast90Days == 0 && 
                           p.AverageDailyConsumption > 0 && 
                           p.CurrentParQuantity > 0; // Running consistently well above trigger
                })
                .OrderByDescending(p => Math.Abs(p.EstimatedAnnualSavings))
                .ToList();
        }
    }
}
