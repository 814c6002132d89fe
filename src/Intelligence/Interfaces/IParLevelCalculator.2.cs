using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces;

/// <summary>
/// Computes a suggested par level and reorder threshold for a ConsumptionProfile,
/// using the supplied per-unit cost.
/// </summary>
public interface IParLevelCalculator
{
    /// <summary>
    /// Compute a suggestion based on the profile's consumption data.
    /// Caller is responsible for resolving the unit cost.
    /// </summary>
    ParLevelSuggestion ComputeSuggestion(ConsumptionProfile profile, decimal unitCost);
}
