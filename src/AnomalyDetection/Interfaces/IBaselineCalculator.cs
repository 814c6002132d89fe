using Inventory.Core.AnomalyDetection.Model;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Calculates and updates normal usage/stock levels (baselines) for inventory items at locations
/// Baseline represents what is "normal" based on historical patterns
/// </summary>
public interface IBaselineCalculator
{
    /// <summary>
    /// Calculate initial baseline for an inventory item at a location
    /// by analyzing historical events
    /// </summary>
    /// <param name="tenantCode">Tenant code</param>
    /// <param name="inventoryItemID">Item identifier</param>
    /// <param name="locationFriendlyID">Location identifier</param>
    /// <param name="historicalEvents">Historical events for this item/location</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Calculated baseline</returns>
    Task<InventoryItemBaseline> CalculateBaseline(
        string tenantCode,
        Guid inventoryItemID,
        string locationFriendlyID,
        List<InventoryEventWrapper> historicalEvents,
        CancellationToken cancellationToken);

    /// <summary>
    /// Update existing baseline with new event data (incremental update)
    /// </summary>
    /// <param name="existingBaseline">Current baseline to update</param>
    /// <param name="newEvents">New events to incorporate</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Updated baseline</returns>
    Task<InventoryItemBaseline> UpdateBaseline(
        InventoryItemBaseline existingBaseline,
        List<InventoryEventWrapper> newEvents,
        CancellationToken cancellationToken);
}
