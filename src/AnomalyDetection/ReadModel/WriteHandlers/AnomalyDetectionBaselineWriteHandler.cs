/*
 * Stores anomaly-detection baselines in a per-tenant repository taken from a repository cache, and
 * deletes them one at a time or by location. Saving is an upsert keyed on FriendlyID rather than
 * on _id. When a stored baseline has the same FriendlyID, its _id and DateCreated are reused, so
 * repeated saves overwrite one record. Each method looks up the tenant's repository first. On any
 * exception it logs the error with tenant metadata and rethrows, so the caller still sees the
 * failure.
 */
using B3.Common.Logging;
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.AnomalyDetection.ReadModel.WriteHandlers
{
    public class AnomalyDetectionBaselineWriteHandler
    {
        private readonly IEntityRepositoryCache<AnomalyDetectionBaseline, System.Guid> _repositoryCache;
        private readonly IErrorLogger _errorLogger;

        public AnomalyDetectionBaselineWriteHandler(
            IEntityRepositoryCache<AnomalyDetectionBaseline, System.Guid> repositoryCache,
            IErrorLogger errorLogger)
        {
            _repositoryCache = repositoryCache;
            _errorLogger = errorLogger;
        }

        public async Task SaveBaseline(AnomalyDetectionBaseline baseline, string tenantCode, CancellationToken cancellationToken = default)
        {
            try
            {
                // The repository is looked up on every call, so the baseline goes to whichever
                // tenant store tenantCode names.
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);

                // A new Guid is assigned only when _id is unset. When the FriendlyID already
                // exists, the id is replaced below, so this only matters for a create.
                if (baseline._id == default)
                {
                    baseline._id = Guid.NewGuid();
                }

                baseline.DateUpdated = DateTime.UtcNow;

                // Check if baseline already exists by FriendlyID
                var existing = await repository.GetByFriendlyID(baseline.FriendlyID, true);

                // Copying the stored _id makes Update hit the existing record even if the caller
                // passed a different id. Keeping DateCreated preserves the original creation time
                // while DateUpdated moves forward.
                if (existing != null)
                {
                    // Update existing baseline
                    baseline._id = existing._id;
                    baseline.DateCreated = existing.DateCreated;
                    await repository.Update(baseline);
                }
                else
                {
                    // Create new baseline
                    baseline.DateCreated = DateTime.UtcNow;
                    await repository.Create(baseline);
                }
            }
            catch (Exception ex)
            {
                // The message names the location and item friendly IDs for tracing. A bare throw
                // rethrows the original exception with its stack trace intact.
                _errorLogger.AddToErrorLog(ex, $"Failed to save baseline for {baseline.LocationFriendlyID}:{baseline.InventoryItemFriendlyID}", B3.Common.Logging.LogMetaData.Create(tenantCode, baseline.InventoryItemFriendlyID));
                throw;
            }
        }

        public async Task DeleteBaseline(string tenantCode, Guid baselineID, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                await repository.Delete(baselineID);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to delete baseline {baselineID}", B3.Common.Logging.LogMetaData.Create(tenantCode, baselineID.ToString()));
                throw;
            }
        }

        public async Task DeleteBaselinesByLocation(string tenantCode, LocationRecord location, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                // This deletes on the LocationFriendlyID field but passes the location's
                // LocationName as the value, so a baseline is removed only if its
                // LocationFriendlyID equals that name.
                await repository.DeleteBy("LocationFriendlyID", location.LocationName);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to delete baselines for location {location.LocationName}", B3.Common.Logging.LogMetaData.Create(tenantCode, location.LocationName));
                throw;
            }
        }
    }
}
