/*
 * Command to change a location's vendor-order notification mode and time zone.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Commands;

public class ConfigureLocation : DomainCommand
{
  public VendorOrderNotificationModes VendorOrderNotificationMode { get; set; }
  public string TimeZone { get; set; }
}
