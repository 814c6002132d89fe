using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces;

/// <summary>
/// Query handler interface for ConsumptionProfile read models.
/// </summary>
public interface IConsumptionProfileQueryHandler
{
    /// <summary>Get the profile for a specific inventory item.</summary>
    Task<ConsumptionProfile> GetProfile(
        string tenantCode,
        string inventoryItemFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>Get all profiles for a location (top-consumer reports).</summary>
    Task<IEnumerable<ConsumptionProfile>> GetProfilesByLocation(
        string tenantCode,
        string locationFriendlyID,
        CancellationToken cancellationToken = default);

    /// <summary>Get all profiles for a tenant.</summary>
    Task<IEnumerable<ConsumptionProfile>> GetAllProfilesForTenant(
        string tenantCode,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get profiles whose current par differs from the suggested par by more than the threshold.
    /// </summary>
    Task<IEnumerable<ConsumptionProfile>> GetProfilesNeedingParReview(
        string tenantCode,
        string locationFriendlyID = null,
        CancellationToken cancellationToken = default);
}
