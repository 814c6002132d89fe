using B3.Data.Core;
using B3.Tenancy.Core;
using System;

namespace Inventory.Core.Intelligence.Model
{
    /// <summary>
    /// An actionable Par and Reorder Point suggestion derived from a ConsumptionProfile.
    /// This is the primary output of the Intelligence layer - a concrete recommendation
    /// a manager can accept with one click.
    /// </summary>
    public class ParLevelSuggestion : PersistableEntity
    {
        /// <summary>
        /// The friendly ID comes from ToString, so it follows whatever that override returns.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => ToString();

        public string TenantCode { get; set; }

        /// <summary>
        /// References InventoryItemType.FriendlyID
        /// </summary>
        public string InventoryItemFriendlyID { get; set; }

        /// <summary>
        /// References LocationRecord.FriendlyID
        /// </summary>
        public string LocationFriendlyID { get; set; }

        /// <summary>
        /// Unit of measurement for these quantities (e.g. "case", "bottle", "lb").
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Current configured par quantity - what's in the system now.
        /// </summary>
        public decimal CurrentParQuantity { get; set; }

        /// <summary>
        /// Current configured reorder point - what's in the system now.
        /// </summary>
        public decimal CurrentReorderPoint { get; set; }

        /// <summary>
        /// Recommended par quantity based on actual consumption patterns.
        /// </summary>
        public decimal SuggestedParQuantity { get; set; }

        /// <summary>
        /// Recommended reorder point - the count level at which a reorder should be triggered.
        /// </summary>
        public decimal SuggestedReorderPoint { get; set; }

        /// <summary>
        /// Estimated days of safety stock to maintain beyond average lead time.
        /// </summary>
        public decimal SafetyStockDays { get; set; }

        /// <summary>
        /// Estimated excess inventory in units (current par - suggested par, if positive).
        /// </summary>
        public decimal ExcessInventoryUnits { get; set; }

        /// <summary>
        /// Estimated monthly cost savings if suggestion is accepted (excess units * unit cost).
        /// </summary>
        public decimal EstimatedMonthlySavings { get; set; }

        /// <summary>
        /// Estimated annual cost savings (monthly * 12).
        /// </summary>
        public decimal EstimatedAnnualSavings { get; set; }

        /// <summary>
        /// Unit cost of this item in this location (C/U from Rebasing).
        /// </summary>
        public decimal UnitCost { get; set; }

        // -- Pattern data copied from ConsumptionProfile for explainability --

        public string PatternType { get; set; }
        /// <summary>
        /// These fields copy the profile at the time of calculation and do not follow later
        /// recalculations.
        /// </summary>
        public decimal AverageDailyConsumption { get; set; }
        public decimal ConsumptionStdDev { get; set; }
        public decimal ConsumptionTrend { get; set; }
        public decimal PatternConfidence { get; set; }
        public decimal EstimatedLeadTimeDays { get; set; }
        public int ReorderEventsLast90Days { get; set; }
        public int ManualParChangesLast90Days { get; set; }
        public int DaysAnalyzed { get; set; }
        public int CountsAnalyzed { get; set; }

        // -- Lifecycle --

        public SuggestionStatus Status { get; set; }
        /// <summary>
        /// Rejection fields are nullable and stay empty unless Status is Rejected.
        /// </summary>
        public string RejectionReason { get; set; }
        public string AcceptedBy { get; set; }
        public DateTime? AcceptedAt { get; set; }
        public string RejectedBy { get; set; }
        public DateTime? RejectedAt { get; set; }
        public DateTime LastCalculated { get; set; }
    }

    /// <summary>
    /// Every suggestion produced by the calculator starts as Pending, the default value.
    /// </summary>
    public enum SuggestionStatus
    {
        Pending,
        Accepted,
        Rejected
    }
}
