using B3.Data.Core;
using B3.Data.Core.DapperContrib;

namespace Inventory.Core.Intelligence.Model
{
    /// <summary>
    /// Per-item consumption analysis. The query handler only flags profiles that have at least 5
    /// counts and a PatternType other than "Insufficient".
    /// </summary>
    public class ConsumptionProfile : PersistableEntity
    {
        /// <summary>
        /// The friendly ID is the item's friendly ID, so saving a profile for an item that already
        /// has one replaces it.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => InventoryItemFriendlyID;

        [ExplicitKey]
        public override Guid _id { get; set; }

        public string TenantCode { get; set; }
        public string LocationFriendlyID { get; set; }
        public string InventoryItemFriendlyID { get; set; }
        public string PatternType { get; set; } // Linear, Exponential, Seasonal, Random, Insufficient
        public decimal PatternConfidence { get; set; } // 0.0 to 1.0
        public decimal AverageDailyConsumption { get; set; }
        public decimal ConsumptionStdDev { get; set; }
        public decimal ConsumptionTrend { get; set; }
        public decimal EstimatedLeadTimeDays { get; set; }
        public int ReorderEventsLast90Days { get; set; }
        public int ManualParChangesLast90Days { get; set; }
        public decimal CurrentParQuantity { get; set; }
        public decimal CurrentReorderPoint { get; set; }
        /// <summary>
        /// The query handler skips the variance check when this is zero or negative.
        /// </summary>
        public decimal ComputedOptimalPar { get; set; }
        public decimal ComputedOptimalReorderPoint { get; set; }
        public decimal EstimatedAnnualSavings { get; set; }
        public int DaysAnalyzed { get; set; }
        public int CountsAnalyzed { get; set; }
        public DateTime LastCalculated { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
