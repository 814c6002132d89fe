/*
 * Event emitted instead of completion when a session never started. Applying it only sets
 * ErrorMessage.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.CountingSession.Events
{
    public class CountingSessionErrorOccurred : DomainEvent
    {
        public string ErrorMessage { get; set; }
    }
}
