/*
 * Event that opens a counting session. Applying it throws ArgumentNullException unless
 * LocationFriendlyID and Platform are non-empty.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.CountingSession.Events
{
    public class CountingSessionStarted : DomainEvent
    {
        public string LocationFriendlyID { get; set; }
        
        public string Source { get; set; }
        
        public string Platform { get; set; }
    }
}
