/*
 * Plain data holders that gather what is known around one detected anomaly: its baseline, the
 * counter's history, recent counts, peer item movements, nearby vendor orders, and cost and par
 * settings. AnomalyContext aggregates the other types, and its three lists start empty rather than
 * null, so code filling or reading it can append and enumerate without null checks. No type here
 * computes anything, so every derived value, such as a percent change or the financial impact, is
 * whatever the filling code stored.
 */
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.Intelligence.Model
{
    public class AnomalyContext
    {
        public DetectedAnomaly Anomaly { get; set; }
        public AnomalyDetectionBaseline Baseline { get; set; }
        public UserContext CounterContext { get; set; }
        public List<CountRecord> RecentCounts { get; set; } = new();
        public List<PeerItemMovement> PeerItemMovements { get; set; } = new();
        public List<VendorOrderCorrelation> VendorOrderCorrelations { get; set; } = new();
        public decimal EstimatedFinancialImpact { get; set; }
        public decimal UnitCost { get; set; }
        public string ItemName { get; set; }
        public string Unit { get; set; }
        public decimal CurrentParQuantity { get; set; }
        public decimal CurrentReorderPoint { get; set; }
    }

    public class CountRecord
    {
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public DateTime DateCounted { get; set; }
        public string CountedBy { get; set; }
    }

    public class PeerItemMovement
    {
        public string ItemName { get; set; }
        public string GroupName { get; set; }
        public decimal PreviousQuantity { get; set; }
        public decimal CurrentQuantity { get; set; }
        public decimal PercentChange { get; set; }
    }

    public class VendorOrderCorrelation
    {
        public string VendorName { get; set; }
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Stored as a ready-made flag; no time window for "near" is defined in this class.
        /// </summary>
        public bool IsNearAnomalyDate { get; set; }
        public decimal QuantityOrdered { get; set; }
    }

    public class UserContext
    {
        public string UserID { get; set; }
        public int TotalCountsForThisItem { get; set; }
        public bool IsUsualCounter { get; set; }
        public decimal AverageQuantityCounted { get; set; }
    }
}
