/*
 * Returns the temporary last-count rows for one location. The tenant's repository is resolved from
 * the cache on each call and filtered on LocationFriendlyID against the location's LocationName.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers
{
	public class InventoryTemporaryItemLastCountAtLocationQueryHandler : IInventoryTemporaryItemLastCountAtLocationQueryHandler
	{
		private readonly IEntityRepositoryCache<InventoryTemporaryItemLastCountAtLocation, Guid> _repositoryCache;

		public InventoryTemporaryItemLastCountAtLocationQueryHandler(IEntityRepositoryCache<InventoryTemporaryItemLastCountAtLocation, Guid> repositoryCache)
		{
			_repositoryCache = repositoryCache;
		}

		public async Task<IEnumerable<InventoryTemporaryItemLastCountAtLocation>> GetInventoryItemLastCountByLocation(LocationRecord location, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			// No ordering is applied, so rows arrive in whatever order the repository gives.
			return await repository.GetBy("LocationFriendlyID", location.LocationName);
		}
	}
}
