/*
 * Reads current-stock rows from a per-tenant repository. The repository is fetched from the cache
 * on every call, and the query returns either all rows or those for one location.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers
{
	public class CurrentStockQueryHandler : ICurrentStockQueryHandler
	{
		private readonly IEntityRepositoryCache<CurrentStock, Guid> _repositoryCache;

		public CurrentStockQueryHandler(IEntityRepositoryCache<CurrentStock, Guid> repositoryCache)
		{
			_repositoryCache = repositoryCache;
		}

		public async Task<IEnumerable<CurrentStock>> GetCurrentStock(string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetAll();
		}

		public async Task<IEnumerable<CurrentStock>> GetCurrentStockByLocation(LocationRecord location, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			// Filters the LocationFriendlyID column by the location's LocationName, so those two
			// values must match for rows to come back.
			return await repository.GetBy("LocationFriendlyID", location.LocationName);
		}
	}
}
