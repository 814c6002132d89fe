namespace Inventory.Core.Intelligence.Model
{
    /// <summary>
    /// Computed consumption statistics for a single inventory item at a single location.
    /// Calculated by ConsumptionProfileCalculator from InventoryItemCounted event streams.
    /// </summary>
    public partial class ConsumptionProfile
    {
        /// <summary>
        /// Individual daily consumption values used to derive the statistics above.
        /// </summary>
        public decimal[] DailyConsumptionValues { get; set; }
    }
}
