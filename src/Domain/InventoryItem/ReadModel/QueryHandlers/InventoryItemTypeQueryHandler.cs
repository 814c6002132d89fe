/*
 * Serves item-type read-model lookups for a tenant, and each call first resolves the tenant's
 * repository from the cache. Most methods are thin wrappers over GetByID, GetAll or GetBy with a
 * column name and value. GetByFriendlyID builds on GetBy. GetByLocation can widen a location query
 * with items stored without a location.
 */
using B3.Data.Core.Repositories;
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers
{
	public class InventoryItemTypeQueryHandler : IInventoryItemTypeQueryHandler
	{
		private readonly IEntityRepositoryCache<InventoryItemType, Guid> _repositoryCache;

		public InventoryItemTypeQueryHandler(IEntityRepositoryCache<InventoryItemType, Guid> repositoryCache)
		{
			_repositoryCache = repositoryCache;
		}

		public async Task<InventoryItemType> GetByID(Guid id, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetByID(id);
		}

		public async Task<IEnumerable<InventoryItemType>> GetAll(string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetAll();
		}

		public async Task<IEnumerable<InventoryItemType>> GetBy(string name, string value, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetBy(name, value);
		}

		public async Task<IEnumerable<InventoryItemType>> GetByLocation(LocationRecord location, string tenantCode, bool includeUnspecifiedLocationItems = false)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			// A null result from GetBy becomes an empty list, so the AddRange calls below always
			// have a list to extend.
			var itemsForLocation = (await repository.GetBy("LocationFriendlyID", location.LocationName))?.ToList() ?? new List<InventoryItemType>();
			if (includeUnspecifiedLocationItems)
			{
				// Blank and null LocationFriendlyID values are queried separately to cover both
				// forms of "no location". Both sets are appended after the location's own items,
				// so duplicates are not removed.
				var itemsNoLocationBlanks = await repository.GetBy("LocationFriendlyID", "");
				var itemsNoLocationNulls = await repository.GetBy("LocationFriendlyID", null);
				itemsForLocation.AddRange(itemsNoLocationBlanks);
				itemsForLocation.AddRange(itemsNoLocationNulls);
			}

			return itemsForLocation;
		}

		public async Task<IEnumerable<InventoryItemType>> GetByGroupName(string groupName, string tenantCode)
		{
			var repository = await _repositoryCache.GetRepositoryForTenant(tenantCode);
			return await repository.GetBy("GroupName", groupName);
		}

		/// <summary>
		/// Takes the first row when several share the friendly ID, and null when none do. The
		/// policy uses this to detect duplicate names.
		/// </summary>
		public async Task<InventoryItemType> GetByFriendlyID(string friendlyID, string tenantCode, CancellationToken cancellationToken)
		{
			return (await GetBy("FriendlyID", friendlyID, tenantCode)).FirstOrDefault();
		}
	}
}
