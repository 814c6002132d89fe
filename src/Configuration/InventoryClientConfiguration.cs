using System;

namespace Inventory.Core.Configuration
{
    public class InventoryClientConfiguration
    {
        /// <summary>
        /// This is obsolete because we will use the new ServiceDirectory resolution method
        /// </summary>
        [Obsolete("Need to migrate to b3config Service configuration")]
        public string InventoryAPIURL { get; set; }

        public string APIKey { get; set; }

        /// <summary>
        /// Time limit applied to client operations.
        /// </summary>
        public TimeSpan OperationTimeout { get; set; }

        /// <summary>
        /// How many note stream events are loaded at first.
        /// </summary>
        public int InitialNumberOfNoteStreamEventsToLoad { get; set; }

        /// <summary>
        /// Controls whether users are required to grant location permissions before using the application.
        /// When false, makes all INVENTRACK_LOCATION permissions optional and shows "Locations" instead of "My Locations".
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool IsLocationPermissionRequiredToRun { get; set; } = true;

        /// <summary>
        /// Controls whether data upload functionality is enabled (Feature Requirement: FR-2.1.1)
        /// When false, hides upload option from dashboard and disables upload routes
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool IsDataUploadEnabled { get; set; } = true;

        /// <summary>
        /// Controls whether multiple location functionality is enabled (Feature Requirement: FR-2.1.2)
        /// When false, hides multiple location selection and forces single location mode
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool IsMultipleLocationsEnabled { get; set; } = true;

        /// <summary>
        /// Controls whether Easy2Time functionality is enabled (Feature Requirement: FR-2.1.3)
        /// When false, disables location requirement for count sessions and hides Easy2Time features
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool IsEasy2TimeEnabled { get; set; } = true;

        /// <summary>
        /// Controls whether vendor functionality is enabled (Feature Requirement: FR-2.2.3)
        /// When false, hides vendor creation features and removes vendor columns from views
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool AreVendorsEnabled { get; set; } = true;

        /// <summary>
        /// Controls whether item editing is enabled (Feature Requirement: FR-1.3)
        /// When false, hides Add Item, Edit Item, and VendorOrderRecords menu options
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool CanEditItems { get; set; } = true;

        /// <summary>
        /// Controls whether reports functionality is enabled (Feature Requirement: FR-10)
        /// When false, hides the entire Reports menu section from dashboard
        /// Default: true (preserves current behavior for existing clients)
        /// </summary>
        public bool AreReportsEnabled { get; set; } = true;
    }
}
