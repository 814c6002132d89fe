namespace Inventory.Core.Configuration
{
    /// <summary>
    /// NOTE: This configuration will be bound to the specific B3Config Record "inventory-api" If you move or change this location, you need to change the ServiceName property. Ideally this should be its own project or library.
    /// </summary>
    public class InventoryAPIConfiguration
    {
        /// <summary>
        /// A fixed name used to bind this configuration, and it cannot be set from outside.
        /// </summary>
        public string ServiceName => "inventory-api";

        public string RunEnvironment { get; set; }
        
        public bool IsDebugMode { get; set; }
        
        public string APIKey { get; set; }

        /// <summary>
        /// Flag that turns the authorization requirement off.
        /// </summary>
        public bool DisableAuthorizationRequirement { get; set; }

        public string EventStoreType { get; set; }

        public string ReadModelDatabaseType { get; set; }
        
        public string APIRoutePrefix { get; set; }

        /// <summary>
        /// Needs to be configured if running in a container. It sholud be used for referencing the API in a container for a API to API call. That way DNS resolutio will work.
        /// </summary>
        public string MyOwnAPIURL { get; set; }
    }
}
