/*
 * Command that establishes a location with a name and time zone.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Commands;

public class EstablishLocation : DomainCommand
{
  public string LocationName { get; set; }
  public string TimeZone { get; set; }
}
