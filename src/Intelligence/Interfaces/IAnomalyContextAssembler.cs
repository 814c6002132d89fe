using Inventory.Core.Intelligence.Model;

namespace Inventory.Core.Intelligence.Interfaces;

/// <summary>
/// Assembles the full context needed to explain an anomaly.
/// </summary>
public interface IAnomalyContextAssembler
{
    /// <summary>
    /// Assemble the explanation context for an anomaly identified by tenant + anomaly ID.
    /// </summary>
    Task<AnomalyContext> AssembleContext(string tenantCode, Guid anomalyID, CancellationToken cancellationToken = default);
}
