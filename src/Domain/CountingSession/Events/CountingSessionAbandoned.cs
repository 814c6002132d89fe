/*
 * Event recording an abandoned session. ElapsedTime runs from the session's StartedAt to when the
 * command was handled, and ItemsCountedBeforeAbandonment becomes the session's ItemsCountedTotal.
 */
using B3.CQRS.Core.Base;
using System;

namespace Inventory.Core.Domain.CountingSession.Events
{
    public class CountingSessionAbandoned : DomainEvent
    {
        public string Source { get; set; }

        public string Platform { get; set; }

        public TimeSpan ElapsedTime { get; set; }

        public string Reason { get; set; }

        public int ItemsCountedBeforeAbandonment { get; set; }
    }
}
