/*
 * Reads the last count recorded for temporary items at one location in a tenant.
 */
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;

public interface IInventoryTemporaryItemLastCountAtLocationQueryHandler
{
    Task<IEnumerable<InventoryTemporaryItemLastCountAtLocation>> GetInventoryItemLastCountByLocation(LocationRecord location, string tenantCode);
}
