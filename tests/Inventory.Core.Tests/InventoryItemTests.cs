/*
 * Exercises the inventory item aggregate end to end. Each test sends commands through the fixture
 * into one tenant database that the whole class shares. It then checks the outcome in the item's
 * raw event stream, in the item type and current stock read models, and in notifications on the
 * process-wide PubSub hub. Locations are made unique per test, so tests that share the tenant
 * never see each other's item rows.
 */
using B3.Common.ErrorHandling.Exceptions;
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.Notifications;
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Domain.Location.ReadModel;
using PubSub;
using Item = Inventory.Core.Domain.InventoryItem.Model.InventoryItem;

namespace Inventory.Core.Tests;

public class InventoryItemTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    /// <summary>
    /// Returns the event names of one item's stream in the order the store loads them. An empty
    /// list means nothing was stored for that ID, which is how rejected and deleted items are
    /// checked.
    /// </summary>
    private async Task<List<string>> EventNames(Guid itemID) =>
        (await (await f.EventStore()).LoadRawEventsFor<Item>(itemID, f.Tenant, default)).Select(e => e.EventName).ToList();

    /// <summary>
    /// Finds the current stock row by its item aggregate ID column. SingleOrDefault gives null when
    /// no row exists and throws if there are two.
    /// </summary>
    private async Task<CurrentStock> Stock(Guid itemID) =>
        (await (await f.Repository<CurrentStock>()).GetBy(nameof(CurrentStock.InventoryItemAggregateID), itemID)).SingleOrDefault();

    [Fact]
    public async Task AddItem_writes_the_item_type_sorted_last_in_its_group_and_notifies_unless_loaded()
    {
        // Hub.Default is process-wide, so this list can also collect notifications raised by other
        // tests, and the assertions only check membership. The lock guards the list because the
        // handler may run on another thread.
        var published = new List<Guid>();
        Hub.Default.Subscribe<InventoryItemTypeChanged>(c => { lock (published) published.Add(c.ID); });
        var location = TenantFixture.Unique("Bar");
        // An item in a different group goes first to show that sort numbers count per group: the
        // three Fruit items still get 0, 1 and 2.
        await f.AddItem(location, "Other", group: "Dry");
        var first = await f.AddItem(location, "Limes", group: "Fruit");
        var second = await f.AddItem(location, "Lemons", group: "Fruit");
        var loaded = await f.AddItem(location, "Oranges", group: "Fruit", createdBy: "loader");

        var types = (await f.Wiring.InventoryItemTypes.GetByLocation(new LocationRecord { LocationName = location }, f.Tenant)).ToDictionary(t => t._id);
        // Sort numbers follow the order of adding within the group. The item added by "loader"
        // still takes the next number, 2.
        Assert.Equal([0, 1, 2], new[] { first, second, loaded }.Select(id => types[id].SortNumber));
        // The friendly ID is location, colon, name, comma, unit. With the default unit "case" this
        // gives "{location}:Limes,case".
        Assert.Equal($"{location}:Limes,case", types[first].FriendlyID);
        // A newly added item has exactly one event, so Single yields the ID of its added event.
        // The notification carries that same value as its ID.
        var addedEventID = async (Guid id) => (await (await f.EventStore()).LoadRawEventsFor<Item>(id, f.Tenant, default)).Single().ID;
        Assert.Contains(await addedEventID(first), published);
        // An item created by "loader" is written to the read model but raises no item type
        // notification.
        Assert.DoesNotContain(await addedEventID(loaded), published);
    }

    [Fact]
    public async Task A_second_item_with_the_same_location_name_and_unit_is_rejected()
    {
        var location = TenantFixture.Unique("Bar");
        await f.AddItem(location, "Limes");
        var duplicate = Guid.NewGuid();

        // Same location, name and unit as the existing item, so the command throws the friendly
        // exception and no event is stored under the new ID.
        await Assert.ThrowsAsync<SimpleFriendlyException>(() => f.Send(new AddItem
        {
            AggregateID = duplicate, CreatedBy = "tester", Name = "Limes", Unit = "case", LocationFriendlyID = location, ParQuantity = 1
        }));
        Assert.Empty(await EventNames(duplicate));
        // Only the unit differs, which is enough to make the item distinct, so this add succeeds.
        await f.AddItem(location, "Limes", unit: "bag");
    }

    [Fact]
    public async Task BulkLoadItem_creates_the_item_then_sends_only_the_changed_fields()
    {
        var id = Guid.NewGuid();
        var location = TenantFixture.Unique("Bar");
        var load = new BulkLoadItem
        {
            AggregateID = id, CreatedBy = "loader", Name = "Limes", Unit = "case", LocationFriendlyID = location,
            ParQuantity = 10, ReorderPointQuantity = 4, PreferredVendor = "Fresh", GroupName = "Fruit", Cost = 2
        };
        // The second identical send adds no event. Only the cost change on the third send adds
        // ItemCostChanged after ItemAdded.
        await f.Send(load);
        await f.Send(load);
        load.Cost = 3;
        await f.Send(load);

        Assert.Equal(["ItemAdded", "ItemCostChanged"], await EventNames(id));
        Assert.Equal(3, (await f.Wiring.InventoryItemTypes.GetByID(id, f.Tenant)).Cost);
    }

    [Fact]
    public async Task Changes_to_an_item_rebuild_its_item_type()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");
        // The vendor is sent with surrounding spaces and read back as "Fresh", so it is trimmed on
        // the way in.
        await f.Send(new ChangePreferredVendor { AggregateID = id, Vendor = " Fresh " });
        await f.Send(new ChangeItemQuantityConfiguration { AggregateID = id, ParQuantity = 12, ReorderPointQuantity = 5 });
        await f.Send(new AssignToGroup { AggregateID = id, GroupName = "Fruit" });
        await f.Send(new ChangeItemUnit { AggregateID = id, Unit = "bag" });
        await f.Send(new ChangeItemCost { AggregateID = id, Cost = 4.5m });
        await f.Send(new SortItem { AggregateID = id, SortNumber = 7 });
        await f.Send(new ChangeItemSKU { AggregateID = id, SKU = "L-1" });
        // Basic info overrides the name and the SKU set just before ("L-1" becomes "L-2"). Its
        // CreatedBy "editor" does not replace the creator, which stays "tester" from AddItem.
        await f.Send(new UpdateItemBasicInfo { AggregateID = id, Name = "Key Limes", SKU = "L-2", LocationFriendlyID = location, Unit = "bag", CreatedBy = "editor" });
        await f.Send(new ArchiveItem { AggregateID = id });

        var type = await f.Wiring.InventoryItemTypes.GetByID(id, f.Tenant);
        Assert.Equal(("Key Limes", "bag", "L-2", "Fresh", "Fruit"), (type.Name, type.Unit, type.SKU, type.PreferredVendor, type.GroupName));
        Assert.Equal((12m, 5m, 4.5m, 7), (type.ParQuantity, type.ReorderPointQuantity, type.Cost, type.SortNumber));
        Assert.True(type.IsArchived);
        Assert.Equal("tester", type.CreatedBy);
    }

    [Fact]
    public async Task A_negative_par_or_cost_is_rejected()
    {
        var id = await f.AddItem(TenantFixture.Unique("Bar"), "Limes", par: 10, cost: 2);

        // Each invalid change throws ArgumentException and stores no event, so par and cost keep
        // their values from AddItem: 10 and 2.
        await Assert.ThrowsAsync<ArgumentException>(() => f.Send(new ChangeItemQuantityConfiguration { AggregateID = id, ParQuantity = -1, ReorderPointQuantity = 1 }));
        await Assert.ThrowsAsync<ArgumentException>(() => f.Send(new ChangeItemCost { AggregateID = id, Cost = -1 }));
        var type = await f.Wiring.InventoryItemTypes.GetByID(id, f.Tenant);
        Assert.Equal((10m, 2m), (type.ParQuantity, type.Cost));
        Assert.Equal(["ItemAdded"], await EventNames(id));
    }

    [Fact]
    public async Task RebuildIfOlderThan_rebuilds_only_a_record_updated_at_or_before_the_date()
    {
        var id = await f.AddItem(TenantFixture.Unique("Bar"), "Limes");
        var repository = await f.Repository<InventoryItemType>();
        // The read model row is edited directly so that it differs from what the events produce. A
        // rebuild shows up as the name returning to "Limes".
        var stale = await repository.GetByID(id);
        stale.Name = "Stale";
        stale.DateUpdated = DateTime.UtcNow.AddDays(-2);
        await repository.Update(stale);

        // The row was updated two days ago, which is later than the cutoff of three days ago, so
        // nothing is rebuilt and the edited name stays.
        await f.Wiring.InventoryItemTypeWriter.RebuildIfOlderThan(id, f.Tenant, DateTime.UtcNow.AddDays(-3), default);
        Assert.Equal("Stale", (await repository.GetByID(id)).Name);
        // With a cutoff of one day ago the row is older than the cutoff, so it is rebuilt from the
        // events.
        await f.Wiring.InventoryItemTypeWriter.RebuildIfOlderThan(id, f.Tenant, DateTime.UtcNow.AddDays(-1), default);
        Assert.Equal("Limes", (await repository.GetByID(id)).Name);
        // An unknown ID passes quietly with the default last argument. With false it throws
        // Exception itself, since ThrowsAsync matches the exact type.
        await f.Wiring.InventoryItemTypeWriter.RebuildIfOlderThan(Guid.NewGuid(), f.Tenant, DateTime.UtcNow, default);
        await Assert.ThrowsAsync<Exception>(() => f.Wiring.InventoryItemTypeWriter.RebuildIfOlderThan(Guid.NewGuid(), f.Tenant, DateTime.UtcNow, default, false));
    }

    [Fact]
    public async Task Adding_and_removing_quantity_changes_the_stock_and_a_removal_stops_at_zero()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");
        // A count of 5 sets the stock, and adding 3 then gives 8 on hand.
        await f.Count(id, location, 5);
        await f.Send(new AddItemQuantity { AggregateID = id, QtyAdded = 3, Unit = "case", LocationFriendlyID = location });
        Assert.Equal(8, (await Stock(id)).QuantityOnHand);

        // Removing 20 from 8 would give -12; the stock stops at 0 instead.
        await f.Send(new RemoveItemQuantity { AggregateID = id, QtyRemoved = 20, Unit = "case", LocationFriendlyID = location });
        Assert.Equal(0, (await Stock(id)).QuantityOnHand);
        await Assert.ThrowsAsync<ArgumentException>(() => f.Send(new AddItemQuantity { AggregateID = id, QtyAdded = -1, LocationFriendlyID = location }));
    }

    [Fact]
    public async Task DeleteItem_removes_its_rows_and_its_events()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");
        var kept = await f.AddItem(location, "Lemons");
        await f.Count(id, location, 3);
        await f.Count(kept, location, 3);
        // A count that is not the final submit, so the item also has a temporary count row that
        // the delete must clear.
        await f.Count(id, location, 4, isFinal: false);

        // Deleting one item must leave the other item at the same location, with its count history
        // and stock, untouched.
        await f.Send(new DeleteItem { AggregateID = id, CreatedBy = "tester" });

        Assert.Null(await f.Wiring.InventoryItemTypes.GetByID(id, f.Tenant));
        Assert.Null(await Stock(id));
        var at = new LocationRecord { LocationName = location };
        Assert.Equal([kept], (await f.Wiring.CountHistories.GetByLocation(at, f.Tenant)).Select(h => h.InventoryItemAggregateID));
        Assert.Empty(await f.Wiring.TemporaryCounts.GetInventoryItemLastCountByLocation(at, f.Tenant));
        // The item's event stream itself is gone, not only its read model rows.
        Assert.Empty(await EventNames(id));
        Assert.NotNull(await Stock(kept));
    }
}
