/*
 * Contract for application settings: service URLs, a connection string, keys, email sender details
 * and tenant and screen labels, almost all settable by callers.
 */
namespace Inventory.Core.Configuration;

public interface IAppConfiguration
{
    bool IsDebugMode { get; set; }
    string DataListQueryUrl { get; set; }
    string DataListWriteUrl { get; set; }
    string ESConnectionString { get; set; }
    string SyncfusionLicenseKey { get; set; }
    /// <summary>
    /// Only this member has no setter, so its value comes from the implementation rather than from
    /// callers.
    /// </summary>
    string SelectedLocationCookieName { get; }
    string InventoryWebURI { get; set; }
    string DataLoaderApiUrl { get; set; }
    string APIAccessKey { get; set; }
    string EmailFromName { get; set; }
    string EmailFromAddress { get; set; }
    string TenantName { get; set; }
    string CountNavigationGroupName { get; set; }
    string CountScreenHeaderPrefix { get; set; }
    string AreaTenantFilter { get; set; }
}
