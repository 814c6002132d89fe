/*
 * Command to start a CountingSession. Platform must stay non-empty after trimming, or applying the
 * resulting event throws.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.CountingSession.Commands
{
    public class StartCountingSession : DomainCommand
    {
        public string LocationFriendlyID { get; set; }

        public string Source { get; set; }

        // Mobile, Web...
        public string Platform { get; set; }
    }
}
