/*
 * Reads count-history rows per tenant, first by location and then, in memory, by item name to pick
 * the newest row for one item.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers
{
	public class InventoryItemCountHistoryQueryHandler : IInventoryItemCountHistoryQueryHandler
	{
		private readonly IEntityRepositoryCache<InventoryItemCountHistory, Guid> _repositoryCache;

		public InventoryItemCountHistoryQueryHandler(IEntityRepositoryCache<InventoryItemCountHistory, Guid> repositoryCache)
		{
			_repositoryCache = repositoryCache;
		}

		public async Task<IEnumerable<InventoryItemCountHistory>> GetByLocation(LocationRecord location, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetBy("LocationFriendlyID", location.LocationName);
		}

		public async Task<InventoryItemCountHistory> GetMostCurrentByItemByLocation(string itemName, LocationRecord location, string tenantCode)
		{
			// Every row for the location is loaded before the exact, case-sensitive item-name
			// filter runs in memory.
			var results = (await GetByLocation(location, tenantCode)).Where(x => x.InventoryItemName == itemName);
			// With no matching rows the result is the default value (null for a class). When
			// DateCreated values tie, the first row found wins.
			return results.MaxBy(x => x.DateCreated);
		}
	}
}
