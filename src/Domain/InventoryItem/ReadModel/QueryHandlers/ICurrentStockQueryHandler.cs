/*
 * Reads current stock rows, either across the whole tenant or narrowed to one location record.
 */
using Inventory.Core.Domain.Location.ReadModel;

namespace Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;

public interface ICurrentStockQueryHandler
{
    Task<IEnumerable<CurrentStock>> GetCurrentStock(string tenantCode);
    Task<IEnumerable<CurrentStock>> GetCurrentStockByLocation(LocationRecord location, string tenantCode);
}
