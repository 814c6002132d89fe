/*
 * Holds shared constants for the inventory core: environment names, supported cultures, data list
 * names, HTTP client names, a default serialized time zone, platform tags and an error message.
 * The nested classes only group values and have no behavior.
 */
using Inventory.Core.Domain.Location.Model;

namespace Inventory.Core.Configuration
{
    public class Constants
    {
        #region Constants Constant
        public class Environments
        {
            public const string AZURE_DEV = "AzureDevelopment";
            public const string LOCAL = "LocalDevelopment";
        }
        public class Localization
        {
            public const string DEFAULT_CULTURE = "en-US";

            /// <summary>
            /// The array is static readonly, so the reference is fixed but its elements can still
            /// be changed at runtime. DEFAULT_CULTURE is its first entry.
            /// </summary>
            public static readonly string[] SUPPORTED_CULTURES = [
                "en-US",
                "fr",
                "es"
            ];
        }

        /// <summary>
        /// Each value equals its own identifier through nameof. Renaming a constant therefore also
        /// changes the string it holds.
        /// </summary>
        public class DataListNames
        {
            public const string LocationRecords = nameof(LocationRecords);
            public const string Groups = nameof(Groups);
            public const string Vendors = nameof(Vendors);
            public const string InventoryItemTypes = nameof(InventoryItemTypes);
            public const string CurrentStocks = nameof(CurrentStocks);
            public const string InventoryItemCountHistories = nameof(InventoryItemCountHistories);
            public const string InventoryItemLastCounts = nameof(InventoryItemLastCounts);
            public const string InventoryTemporaryItemLastCountAtLocations = nameof(InventoryTemporaryItemLastCountAtLocations);
            public const string VendorOrderRecords = nameof(VendorOrderRecords);
        }

        public class HttpClientServices
        {
           
            /// <summary>
            /// These are client names, not addresses; the URL for each is resolved elsewhere.
            /// </summary>
            public const string InventoryAPIServiceClientName = "InventoryService";
            public const string DataListQueryServiceClientName = "DataListQuery";
            public const string DataListWriteServiceClientName = "DataListWrite";
            public const string IdentityServiceClientName = "IdentityService";
            public const string DeviceAuthServiceClientName = "DeviceAuthService";
            public const string TimerServiceClientName = "TimerService";
            public const string NoteStreamServiceClientName = "NoteStreamService";
            public const string TenancyServiceClientName = "TenancyService";
        }

        /// <summary>
        /// This is in the format read by TimeZoneInfo.FromSerializedString. The -360 is the base
        /// UTC offset in minutes, matching the (UTC-06:00) display name, and the bracketed groups
        /// are its daylight-saving adjustment rules.
        /// </summary>
        public const string DEFAULT_TIMEZONE_SERIALIZED_STRING = "Central Standard Time;-360;(UTC-06:00) Central Time (US & Canada);Central Standard Time;Central Daylight Time;[01:01:0001;12:31:2006;60;[0;02:00:00;4;1;0;];[0;02:00:00;10;5;0;];][01:01:2007;12:31:9999;60;[0;02:00:00;3;2;0;];[0;02:00:00;11;1;0;];];";
        public const int WIDTH_MOBILE_DEVICE = 600;

        public const string DATALOADER_CREATEDBY_NAME = "loader";
        
        public const string VendorOrderNotificationModeColumnName = "VendorOrderNotificationMode[DL(VendorOrderNotificationMode)]";


        public const string APP_CORS_POLICY_NAME = "app-cors-policy";


        /// <summary>
        /// CountingSession puts this message on the error event it emits when asked to complete a
        /// session that never started.
        /// </summary>
        public const string ERR_COUNTING_SESSION_NOT_STARTED = "The counting session was not started before final counts were submitted.";

        /// <summary>
        /// These are platform tags. CountingSession requires a non-empty Platform when a start
        /// event is applied, but does not compare it with these values.
        /// </summary>
        public const string PLATFORM_WEB = "web";
        public const string PLATFORM_MOBILE = "mobile";

        #endregion
    }
}
