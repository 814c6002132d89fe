/*
 * Reads inventory item count history rows for one location within a tenant.
 */
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;

public interface IInventoryItemCountHistoryQueryHandler
{
    Task<IEnumerable<InventoryItemCountHistory>> GetByLocation(LocationRecord location, string tenantCode);
}
