/*
 * Event recording a completed session. Duration runs from StartedAt to handling time, and applying
 * the event sets status, total and session metadata.
 */
using B3.CQRS.Core.Base;
using System;

namespace Inventory.Core.Domain.CountingSession.Events
{
    public class CountingSessionCompleted : DomainEvent
    {
        public string LocationFriendlyID { get; set; }

        public string Source { get; set; }

        public string Platform { get; set; }

        public TimeSpan Duration { get; set; }

        public int ItemsCountedTotal { get; set; }
    }
}
