using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces
{
    /// <summary>
    /// Calculates a ConsumptionProfile for a single inventory item at a single location
    /// by analyzing its event stream history.
    /// </summary>
    public interface IConsumptionProfileCalculator
    {
        /// <summary>
        /// Computes a full ConsumptionProfile for the specified item+location pair.
        /// Takes both the aggregate ID and the friendly IDs, so the caller must resolve them to the
        /// same item.
        /// </summary>
        /// <param name="tenantCode">The tenant code.</param>
        /// <param name="inventoryItemAggregateID">The aggregate ID of the inventory item.</param>
        /// <param name="locationFriendlyID">The location friendly ID.</param>
        /// <param name="inventoryItemFriendlyID">The inventory item friendly ID.</param>
        /// <param name="cancellationToken">Cancels reading the event stream.</param>
        /// <returns>A ConsumptionProfile, or null if insufficient data exists.</returns>
        System.Threading.Tasks.Task<ConsumptionProfile> Calculate(
            string tenantCode,
            System.Guid inventoryItemAggregateID,
            string locationFriendlyID,
            string inventoryItemFriendlyID,
            System.Threading.CancellationToken cancellationToken = default);
    }
}
