using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces
{
    /// <summary>
    /// Converts a ConsumptionProfile into an actionable ParLevelSuggestion
    /// using statistical safety-stock calculations.
    /// </summary>
    public interface IParLevelCalculator
    {
        /// <summary>
        /// Computes a suggested Par Level and Reorder Point from a consumption profile.
        /// SuggestedReorderPoint = AvgDaily * LeadTime + (Z * StdDev * sqrt(LeadTime));
        /// SuggestedParQuantity = SuggestedReorderPoint + AvgDaily * LeadTime.
        /// Caller is responsible for resolving the unit cost.
        /// </summary>
        /// <param name="profile">The consumption profile for this item+location.</param>
        /// <param name="unitCost">Current unit cost (C/U) for estimating savings.</param>
        /// <returns>A ParLevelSuggestion with suggested Par and RP values and financial impact.</returns>
        ParLevelSuggestion ComputeSuggestion(ConsumptionProfile profile, decimal unitCost);
    }
}
