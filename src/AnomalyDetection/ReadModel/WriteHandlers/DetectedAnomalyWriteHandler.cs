/*
 * Stores detected anomalies per tenant and manages their lifecycle: save as an upsert by _id,
 * resolve, change status, delete one, and bulk-delete old resolved ones. Each method first takes
 * the tenant's repository from the cache. Saves and updates stamp TenantCode and DateUpdated, so
 * the record carries the tenant it was written under. Resolve and status change load the anomaly
 * by id and throw InvalidOperationException when none is found; the shared catch logs that and
 * rethrows. Status is a plain string, and the cleanup depends on the exact value "Resolved" that
 * ResolveAnomaly writes.
 */
using B3.Common.Logging;
using B3.Data.Core.Repositories;

namespace Inventory.Core.AnomalyDetection.ReadModel.WriteHandlers
{
    public class DetectedAnomalyWriteHandler
    {
        private readonly IEntityRepositoryCache<DetectedAnomaly, System.Guid> _repositoryCache;
        private readonly IErrorLogger _errorLogger;

        public DetectedAnomalyWriteHandler(
            IEntityRepositoryCache<DetectedAnomaly, System.Guid> repositoryCache,
            IErrorLogger errorLogger)
        {
            _repositoryCache = repositoryCache;
            _errorLogger = errorLogger;
        }

        public async Task SaveAnomaly(DetectedAnomaly anomaly, string tenantCode, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);

                // Identity here is the _id itself, not a friendly key. To update rather than
                // create, a caller must pass the stored _id; an unset one gets a fresh Guid and
                // becomes a new record.
                if (anomaly._id == default)
                {
                    anomaly._id = Guid.NewGuid();
                }

                anomaly.TenantCode = tenantCode;
                anomaly.DateUpdated = DateTime.UtcNow;

                // Check if anomaly already exists by ID
                var existing = await repository.GetByID(anomaly._id);

                // On update, only DateCreated is taken from the stored record, so the original
                // creation time survives.
                if (existing != null)
                {
                    // Update existing anomaly
                    anomaly.DateCreated = existing.DateCreated;
                    await repository.Update(anomaly);
                }
                else
                {
                    // Create new anomaly
                    anomaly.DateCreated = DateTime.UtcNow;
                    await repository.Create(anomaly);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to save anomaly {anomaly.AnomalyType} for {anomaly.LocationFriendlyID}:{anomaly.InventoryItemFriendlyID}", B3.Common.Logging.LogMetaData.Create(tenantCode, anomaly.InventoryItemFriendlyID));
                throw;
            }
        }

        public async Task ResolveAnomaly(string tenantCode, Guid anomalyID, string resolvedBy, string resolutionNotes, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                var anomaly = await repository.GetByID(anomalyID);

                // The not-found exception is thrown inside the try, so it is logged like any other
                // failure and then rethrown to the caller.
                if (anomaly == null)
                    throw new InvalidOperationException($"Anomaly {anomalyID} not found for tenant {tenantCode}");

                // The literal "Resolved" must match the filter in DeleteOldResolvedAnomalies. That
                // cleanup also requires ResolvedAt, which is set on the next lines.
                anomaly.Status = "Resolved";
                anomaly.ResolvedBy = resolvedBy;
                anomaly.ResolvedAt = DateTime.UtcNow;
                anomaly.ResolutionNotes = resolutionNotes;
                anomaly.TenantCode = tenantCode;
                anomaly.DateUpdated = DateTime.UtcNow;

                await repository.Update(anomaly);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to resolve anomaly {anomalyID}", B3.Common.Logging.LogMetaData.Create(tenantCode, anomalyID.ToString()));
                throw;
            }
        }

        public async Task UpdateAnomalyStatus(string tenantCode, Guid anomalyID, string newStatus, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                var anomaly = await repository.GetByID(anomalyID);

                if (anomaly == null)
                    throw new InvalidOperationException($"Anomaly {anomalyID} not found for tenant {tenantCode}");

                // newStatus is stored as given with no check. Setting it to "Resolved" here leaves
                // ResolvedAt unset, so DeleteOldResolvedAnomalies will never select that anomaly.
                anomaly.Status = newStatus;
                anomaly.TenantCode = tenantCode;
                anomaly.DateUpdated = DateTime.UtcNow;

                await repository.Update(anomaly);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to update anomaly status for {anomalyID}", B3.Common.Logging.LogMetaData.Create(tenantCode, anomalyID.ToString()));
                throw;
            }
        }

        public async Task DeleteAnomaly(string tenantCode, Guid anomalyID, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                await repository.Delete(anomalyID);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to delete anomaly {anomalyID}", B3.Common.Logging.LogMetaData.Create(tenantCode, anomalyID.ToString()));
                throw;
            }
        }

        public async Task DeleteOldResolvedAnomalies(string tenantCode, DateTime olderThan, CancellationToken cancellationToken = default)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                // All of the tenant's anomalies are loaded and filtered in memory, so the cost
                // grows with the total count, not with the number of matches.
                var allAnomalies = await repository.GetAll();

                // Keeps anomalies whose Status is exactly "Resolved" and whose ResolvedAt is
                // strictly before olderThan. For example, with olderThan at 00:00, one resolved at
                // 23:59 the day before is deleted and one resolved at exactly 00:00 is kept.
                var anomaliesToDelete = allAnomalies
                    .Where(a => a.Status == "Resolved" &&
                           a.ResolvedAt.HasValue &&
                           a.ResolvedAt.Value < olderThan)
                    .ToList();

                // Deletes run one at a time. If one throws, earlier deletes stay done, the rest
                // are skipped, and the exception is logged and rethrown.
                foreach (var anomaly in anomaliesToDelete)
                {
                    await repository.Delete(anomaly._id);
                }
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to delete old resolved anomalies for tenant {tenantCode}", B3.Common.Logging.LogMetaData.Create(tenantCode, "Cleanup"));
                throw;
            }
        }
    }
}
