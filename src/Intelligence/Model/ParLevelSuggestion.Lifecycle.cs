using B3.Data.Core;
using System;

namespace Inventory.Core.Intelligence.Model
{
    /// <summary>
    /// An actionable Par and Reorder Point suggestion derived from a ConsumptionProfile.
    /// This is the primary output of the Intelligence layer - a concrete recommendation
    /// a manager can accept with one click.
    /// </summary>
    public partial class ParLevelSuggestion : PersistableEntity
    {
        /// <summary>
        /// The friendly ID comes from ToString, so it follows whatever that override returns.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => ToString();

        public string TenantCode { get; set; }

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
