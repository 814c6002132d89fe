/*
 * Command asking a CountingSession to abandon. Its text fields are trimmed and copied onto the
 * CountingSessionAbandoned event.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.CountingSession.Commands
{
    public class AbandonCountingSession : DomainCommand
    {
        public string Reason { get; set; }

        public int ItemsCountedBeforeAbandonment { get; set; }

        public string Source { get; set; }

        public string Platform { get; set; }
    }
}
