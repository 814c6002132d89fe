/*
 * An event-sourced location aggregate. Each Handle method turns one command into exactly one event
 * with a fresh ID and a UTC creation time, and the matching Apply method writes that event into
 * the aggregate's state. Establishing sets the name and time zone, sets notifications to Off and
 * marks the location active. Configuring replaces the mode and time zone, and deactivating only
 * clears IsActive. Handlers read no current state before they emit.
 */
using B3.CQRS.Core.Base;
using B3.CQRS.Core.CQRS;
using Inventory.Core.Domain.Location.Commands;
using Inventory.Core.Domain.Location.Events;

namespace Inventory.Core.Domain.Location.Model;

public class Location : Aggregate, IHandleCommand<EstablishLocation>,
  IHandleCommand<ConfigureLocation>,
  IHandleCommand<DeactivateLocation>,
  IApplyEvent<LocationEstablished>,
  IApplyEvent<LocationConfigurationChanged>,
  IApplyEvent<LocationDeactivated>
{
  public string LocationName { get; set; }
  public string TimeZone { get; set; }
  public VendorOrderNotificationModes VendorOrderNotificationMode { get; set; }
  public bool IsActive { get; set; }
  public IEnumerable<DomainEvent> Handle(EstablishLocation c)
  {
    // The name is trimmed when the event is built; a null name stays null and is rejected later,
    // in Apply.
    yield return new LocationEstablished
    {
      ID = Guid.NewGuid(),
      AggregateID = c.AggregateID,
      CreatedBy = c.CreatedBy,
      Created = DateTime.UtcNow,
      LocationName = c.LocationName?.Trim(),
      TimeZone = c.TimeZone
    };
  }

  public void Apply(LocationEstablished e)
  {
    // Validation runs on apply, not on handle, so a name of only spaces is trimmed to "" by the
    // handler and then throws here.
    if (string.IsNullOrEmpty(e.LocationName))
      throw new ArgumentNullException(nameof(LocationName));

    AggregateID = e.AggregateID;
    LocationName = e.LocationName;
    TimeZone = e.TimeZone;

    // Every newly established location starts with notifications Off, whatever the command
    // carried.
    VendorOrderNotificationMode = VendorOrderNotificationModes.Off;
    IsActive = true;
  }
  public IEnumerable<DomainEvent> Handle(ConfigureLocation c)
  {
    yield return new LocationConfigurationChanged
    {
      ID = Guid.NewGuid(),
      AggregateID = c.AggregateID,
      CreatedBy = c.CreatedBy,
      Created = DateTime.UtcNow,
      VendorOrderNotificationMode = c.VendorOrderNotificationMode,
      TimeZone = c.TimeZone?.Trim()
    };
  }

  public void Apply(LocationConfigurationChanged e)
  {
    // Both values are overwritten, including with null when the command's time zone was null.
    VendorOrderNotificationMode = e.VendorOrderNotificationMode;
    TimeZone = e.TimeZone;
  }
  public IEnumerable<DomainEvent> Handle(DeactivateLocation c)
  {
    yield return new LocationDeactivated
    {
      ID = Guid.NewGuid(),
      AggregateID = c.AggregateID,
      CreatedBy = c.CreatedBy,
      Created = DateTime.UtcNow,
      Reason = c.Reason?.Trim()
    };
  }

  public void Apply(LocationDeactivated e)
  {
    // Only the active flag changes; the reason stays on the event.
    IsActive = false;
  }
}
