using System;

namespace Inventory.Core.Configuration
{
    /// <summary>
    /// Configuration for D365 Service Bus integration
    /// </summary>
    public class Dynamics365Configuration
    {
        /// <summary>
        /// Whether Dynamics 365 integration is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Azure Service Bus connection string
        /// </summary>
        public string ServiceBusConnectionString { get; set; }

        /// <summary>
        /// Prefix for queue names (will be combined with tenant code)
        /// E.g., "d365comm" becomes "d365comm-{tenantcode}"
        /// </summary>
        public string QueueNamePrefix { get; set; }

        /// <summary>
        /// Builds the full queue name for a specific tenant
        /// </summary>
        public string BuildTenantCommunicationQueueName(string tenantCode)
        {
            // The name is lowercased as a whole; for example, prefix "D365comm" with tenant "ACME"
            // gives "d365comm-acme".
            return $"{QueueNamePrefix}-{tenantCode}".ToLowerInvariant();
        }
    }
}
