/*
 * Event that marks a location inactive; Location does not keep its reason.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Events;

public class LocationDeactivated : DomainEvent
{
  public string Reason { get; set; }
}
