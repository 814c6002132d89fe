/*
 * Command to complete a CountingSession. The handler copies its fields into
 * CountingSessionCompleted only if the session has started.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.CountingSession.Commands
{
    public class CompleteCountingSession : DomainCommand
    {
        public string LocationFriendlyID { get; set; }

        public int ItemsCountedTotal { get; set; }

        public string Source { get; set; }

        public string Platform { get; set; }
    }
}
