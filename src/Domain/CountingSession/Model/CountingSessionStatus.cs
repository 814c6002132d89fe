/*
 * Lifecycle states of a counting session: running, finished, or given up.
 */
namespace Inventory.Core.Domain.CountingSession.Model;

public enum CountingSessionStatus
{
    InProgress,
    Completed,
    Abandoned
}
