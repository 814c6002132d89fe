/*
 * Event whose notification mode and time zone replace a location's on apply.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Events;

public class LocationConfigurationChanged : DomainEvent
{
  public VendorOrderNotificationModes VendorOrderNotificationMode { get; set; }
  public string TimeZone { get; set; }
}
