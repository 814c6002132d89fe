/*
 * Lookups for inventory item types in one tenant, by ID, name and value pair, group name, location
 * or friendly ID, or all at once.
 */
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;

public interface IInventoryItemTypeQueryHandler
{
    Task<InventoryItemType> GetByID(Guid id, string tenantCode);
    Task<IEnumerable<InventoryItemType>> GetBy(string name, string value, string tenantCode);
    Task<IEnumerable<InventoryItemType>> GetAll(string tenantCode);
    /// <summary>
    /// The flag, false by default, also asks for items with no location set.
    /// </summary>
    Task<IEnumerable<InventoryItemType>> GetByLocation(LocationRecord location, string tenantCode, bool includeUnspecifiedLocationItems = false);
    Task<IEnumerable<InventoryItemType>> GetByGroupName(string groupName, string tenantCode);
    /// <summary>
    /// Only this lookup accepts a cancellation token.
    /// </summary>
    Task<InventoryItemType> GetByFriendlyID(string friendlyID, string tenantCode, CancellationToken cancellationToken = default);
}
