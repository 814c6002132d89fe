/*
 * Event that creates a location; applying it rejects a null or empty name.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Events;

public class LocationEstablished : DomainEvent
{
  public string LocationName { get; set; }
  public string TimeZone { get; set; }
}
