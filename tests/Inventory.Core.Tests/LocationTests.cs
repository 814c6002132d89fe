/*
 * Drives the location aggregate through commands. It checks both the location record, found by its
 * friendly ID, and the aggregate rebuilt from its events.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain;
using Inventory.Core.Domain.Location.Commands;
using Inventory.Core.Domain.Location.ReadModel;
using LocationAggregate = Inventory.Core.Domain.Location.Model.Location;

namespace Inventory.Core.Tests;

public class LocationTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    [Fact]
    public async Task Location_commands_are_followed_by_the_location_record()
    {
        var id = Guid.NewGuid();
        var name = TenantFixture.Unique("Bar");
        // The name is padded with spaces, yet the record is later found by the bare name, so the
        // name is trimmed before it is stored.
        await f.Send(new EstablishLocation { AggregateID = id, CreatedBy = "tester", LocationName = $"  {name} ", TimeZone = "UTC" });
        await f.Send(new ConfigureLocation { AggregateID = id, CreatedBy = "tester", TimeZone = " America/Chicago ", VendorOrderNotificationMode = VendorOrderNotificationModes.ByLocation });
        await f.Send(new DeactivateLocation { AggregateID = id, CreatedBy = "tester", Reason = "closed" });

        var record = await (await f.Repository<LocationRecord>()).GetByFriendlyID(name);
        Assert.Equal(id, record.ID);
        Assert.Equal("America/Chicago", record.TimeZone);
        // Configuring the ByLocation notification mode is what turns automated vendor orders on in
        // the record.
        Assert.True(record.IsAutomatedVendorOrdersEnabled);
        // Deactivation is checked on the aggregate hydrated from the event store, not on the
        // record.
        var location = await AggregateFactory.GetHydratedAggregate<LocationAggregate>(id, f.Tenant, await f.EventStore());
        Assert.False(location.IsActive);
    }

    [Fact]
    public async Task An_empty_location_name_is_rejected_and_nothing_is_stored()
    {
        var id = Guid.NewGuid();
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new EstablishLocation { AggregateID = id, CreatedBy = "tester", LocationName = "  " }));

        // With no events stored, the hydrated aggregate keeps an empty ID, showing that the failed
        // command wrote nothing.
        Assert.Equal(Guid.Empty, (await AggregateFactory.GetHydratedAggregate<LocationAggregate>(id, f.Tenant, await f.EventStore())).AggregateID);
        Assert.Null(await (await f.Repository<LocationRecord>()).GetByID(id));
    }
}
