/*
 * Command to deactivate a location, with a free-text reason.
 */
using B3.CQRS.Core.Base;

namespace Inventory.Core.Domain.Location.Commands;

public class DeactivateLocation : DomainCommand
{
  public string Reason { get; set; }
}
