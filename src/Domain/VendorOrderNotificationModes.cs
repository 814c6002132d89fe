namespace Inventory.Core.Domain;

/// <summary>
/// Selects when the Vendor Order Processor fires vendor notification emails.
///   Off         - never email anyone
///   ByVendorOrder - one CSV per vendor order (per day/vendor pair)
///   ByLocation  - one CSV per location, aggregated across every closed
///                 vendor order at that location, regardless of vendor
/// </summary>
public enum VendorOrderNotificationModes
{
    /// <summary>
    /// Chosen per processor run; Off sends no vendor email at all.
    /// </summary>
    Off,
    ByVendorOrder,
    ByLocation
}
