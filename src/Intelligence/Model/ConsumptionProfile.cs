using B3.Data.Core;
using B3.Data.Core.DapperContrib;

namespace Inventory.Core.Intelligence.Model
{
    /// <summary>
    /// Per-item consumption analysis. The query handler only flags profiles that have at least 5
    /// counts and a PatternType other than "Insufficient".
    /// </summary>
    public partial class ConsumptionProfile : PersistableEntity
    {
        /// <summary>
        /// The friendly ID is the item's friendly ID, so saving a profile for an item that already
        /// has one replaces it.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => InventoryItemFriendlyID;

        [ExplicitKey]
        public override Guid _id { get; set; }

        /// <summary>
        /// This is set from the calculator's tenant code argument and is not part of the friendly
        /// ID.
        /// </summary>
        public string TenantCode { get; set; }
        /// <summary>
        /// References LocationRecord.FriendlyID
        /// </summary>
        public string LocationFriendlyID { get; set; }
        /// <summary>
        /// References InventoryItemType.FriendlyID
        /// </summary>
        public string InventoryItemFriendlyID { get; set; }
        /// <summary>
        /// Consumption pattern classification: "Steady", "Trending", "Erratic", "Insufficient".
        /// </summary>
        public string PatternType { get; set; } // Linear, Exponential, Seasonal, Random, Insufficient
        /// <summary>
        /// How confident the system is in this pattern classification (0.0 - 1.0).
        /// Low confidence = small sample size or high variance. High confidence = many consistent counts.
        /// </summary>
        public decimal PatternConfidence { get; set; } // 0.0 to 1.0
        /// <summary>
        /// Average units consumed per day, computed from FinalSubmitCount deltas.
        /// </summary>
        public decimal AverageDailyConsumption { get; set; }
        /// <summary>
        /// Standard deviation of daily consumption values - indicates how consistent consumption is.
        /// </summary>
        public decimal ConsumptionStdDev { get; set; }
        /// <summary>
        /// Linear regression slope over the daily consumption values, normalized by their mean.
        /// Positive = increasing consumption, Negative = decreasing.
        /// </summary>
        public decimal ConsumptionTrend { get; set; }
        /// <summary>
        /// Estimated average lead time in days (time between ItemCountWasBelowReorderPoint and ItemCounted
        /// where the item count actually increased).
        /// </summary>
        public decimal EstimatedLeadTimeDays { get; set; }
        /// <summary>
        /// Number of below-reorder-point events observed in the analysis window (last 90 days).
        /// </summary>
        public int ReorderEventsLast90Days { get; set; }
        /// <summary>
        /// Number of Par-level update events (ItemQuantityConfigurationChanged) in the last 90 days.
        /// Indicates how manually volatile Par levels are being managed.
        /// </summary>
        public int ManualParChangesLast90Days { get; set; }
        /// <summary>
        /// Current configured par quantity for this inventory item at this location (for comparison).
        /// </summary>
        public decimal CurrentParQuantity { get; set; }
        /// <summary>
        /// Current configured reorder point quantity (for comparison).
        /// </summary>
        public decimal CurrentReorderPoint { get; set; }
        /// <summary>
        /// The query handler skips the variance check when this is zero or negative.
        /// </summary>
        public decimal ComputedOptimalPar { get; set; }
        public decimal ComputedOptimalReorderPoint { get; set; }
        public decimal EstimatedAnnualSavings { get; set; }
        /// <summary>
        /// Number of days between the first and the last count included in the analysis.
        /// </summary>
        public int DaysAnalyzed { get; set; }
        /// <summary>
        /// Number of count events included in the analysis window.
        /// </summary>
        public int CountsAnalyzed { get; set; }
        /// <summary>
        /// When this profile was last recalculated.
        /// </summary>
        public DateTime LastCalculated { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
