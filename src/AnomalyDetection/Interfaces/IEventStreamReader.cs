using Inventory.Core.AnomalyDetection.Model;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Provides access to the event stream for querying historical and current inventory events.
/// </summary>
public interface IEventStreamReader
{
    /// <summary>
    /// Read all events for a specific inventory item aggregate
    /// </summary>
    /// <param name="tenantCode">Tenant code for multi-tenancy</param>
    /// <param name="inventoryItemID">Aggregate root ID for the inventory item</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of events in the order they occurred</returns>
    Task<List<InventoryEventWrapper>> ReadInventoryItemEvents(
        string tenantCode,
        Guid inventoryItemID,
        CancellationToken cancellationToken);

    /// <summary>
    /// Read all events for a specific location
    /// Used for detecting location-wide patterns and effective stock calculations
    /// </summary>
    /// <param name="tenantCode">Tenant code for multi-tenancy</param>
    /// <param name="locationID">Location aggregate ID</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of events in the order they occurred, grouped by item</returns>
    Task<Dictionary<Guid, List<InventoryEventWrapper>>> ReadLocationEvents(
        string tenantCode,
        Guid locationID,
        CancellationToken cancellationToken);

    /// <summary>
    /// Read events since a specific event number (for incremental processing)
    /// </summary>
    /// <param name="tenantCode">Tenant code for multi-tenancy</param>
    /// <param name="inventoryItemID">Aggregate root ID</param>
    /// <param name="lastEventNumber">Last event number processed</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of new events since the specified event number</returns>
    Task<List<InventoryEventWrapper>> ReadEventsSince(
        string tenantCode,
        Guid inventoryItemID,
        long lastEventNumber,
        CancellationToken cancellationToken);
}
