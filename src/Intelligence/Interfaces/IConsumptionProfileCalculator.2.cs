using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces;

/// <summary>
/// Computes the ConsumptionProfile for a single inventory item AT a location.
/// </summary>
public interface IConsumptionProfileCalculator
{
    /// <summary>
    /// Takes both the aggregate ID and the friendly IDs, so the caller must resolve them to the
    /// same item.
    /// </summary>
    Task<ConsumptionProfile> Calculate(
        string tenantCode,
        Guid inventoryItemAggregateID,
        string locationFriendlyID,
        string inventoryItemFriendlyID,
        CancellationToken cancellationToken = default);
}
