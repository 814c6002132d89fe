/*
 * Saves a consumption profile as an upsert keyed on its FriendlyID. It stamps DateUpdated, then
 * either updates the stored row using its existing ID and creation date, or creates a new row with
 * a fresh DateCreated.
 */
using B3.Common.Logging;
using B3.Data.Core.Repositories;
using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.ReadModel
{
    public class ConsumptionProfileWriteHandler
    {
        private readonly IEntityRepositoryCache<ConsumptionProfile, Guid> _repositoryCache;
        private readonly IErrorLogger _errorLogger;

        public ConsumptionProfileWriteHandler(
            IEntityRepositoryCache<ConsumptionProfile, Guid> repositoryCache,
            IErrorLogger errorLogger)
        {
            _repositoryCache = repositoryCache;
            _errorLogger = errorLogger;
        }

        public async Task SaveProfile(ConsumptionProfile profile, string tenantCode)
        {
            try
            {
                var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
                
                // Ensure ID is set
                if (profile._id == Guid.Empty)
                    profile._id = Guid.NewGuid();
                
                // Update timestamp
                profile.DateUpdated = DateTime.UtcNow;
                
                // Check if profile already exists
                var existingProfile = await repository.GetByFriendlyID(profile.FriendlyID);
                
                if (existingProfile != null)
                {
                    // The stored ID and creation date replace the caller's values. That makes the
                    // update hit the existing row even when a new Guid was assigned above, and it
                    // keeps the original creation time.
                    profile._id = existingProfile._id;
                    profile.DateCreated = existingProfile.DateCreated;
                    await repository.Update(profile);
                }
                else
                {
                    profile.DateCreated = DateTime.UtcNow;
                    await repository.Create(profile);
                }
            }
            catch (Exception ex) 
            {
                _errorLogger.AddToErrorLog(ex, $"Failed to save consumption profile for {profile.InventoryItemFriendlyID}", 
                    LogMetaData.Create(tenantCode, profile.InventoryItemFriendlyID));
                // The failure is logged with the tenant and item, then rethrown so the caller
                // still sees the exception.
                throw;
            }
        }
    }
}
