/*
 * Drives vendor orders through commands and checks three things: the vendor order records, the
 * query handler's split between placed and unplaced orders, and the report data built from orders.
 * Dates are fixed NodaTime local dates. The report tests keep to their own fixture, which lets
 * them use plain location names and exact counts.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Domain.VendorOrder.Commands;
using Inventory.Core.Domain.VendorOrder.Model.ValueObjects;
using Inventory.Core.Domain.VendorOrder.ReadModel;
using NodaTime;
using Order = Inventory.Core.Domain.VendorOrder.Model.VendorOrder;

namespace Inventory.Core.Tests;

public class VendorOrderTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    /// <summary>
    /// Creates an order for one vendor and date, tied to a location ("Bar" unless given), and
    /// returns its new ID.
    /// </summary>
    private async Task<Guid> CreateOrder(string vendor, LocalDate date, string location = "Bar")
    {
        var id = Guid.NewGuid();
        await f.Send(new CreateVendorOrder { AggregateID = id, CreatedBy = "buyer", Vendor = vendor, OrderDate = date, TiedToLocationFriendlyID = location });
        return id;
    }

    /// <summary>
    /// The command's vendor is "any", not the order's vendor, so adding an item does not require
    /// the two to match.
    /// </summary>
    private Task AddToOrder(Guid id, string item, decimal quantity, string location = "Bar", string unit = "case") =>
        f.Send(new AddItemToVendorOrder { AggregateID = id, Vendor = "any", ItemName = item, LocationFriendlyID = location, RequestedQuantity = quantity, Unit = unit });

    [Fact]
    public async Task Vendor_order_commands_are_followed_by_the_vendor_order_record()
    {
        var id = await CreateOrder("Fresh", new LocalDate(2026, 1, 2));
        await AddToOrder(id, "Limes", 3, "Bar");
        // A second add for the same item and location replaces the first quantity. So 5 at Bar
        // plus 2 at Patio gives the record total of 7, not 10.
        await AddToOrder(id, "Limes", 5, "Bar");
        await AddToOrder(id, "Limes", 2, "Patio");
        await AddToOrder(id, "Mint", 1, "Bar", "bunch");
        // The record lists each item once, summed over locations, and sorting makes the comparison
        // independent of order.
        Assert.Equal([("Limes", 7m), ("Mint", 1m)], (await f.Wiring.VendorOrders.GetByVendorOrderID(f.Tenant, id)).Items.Select(i => (i.ItemName, i.Quantity)).Order());

        await f.Send(new AdjustVendorOrderItemQuantity { AggregateID = id, VendorOrderItem = new VendorOrderItem("Limes", 9, "case", DateTime.UtcNow) });
        // Basil is not on the order and is absent afterwards, so adjusting quantities only touches
        // items already present.
        await f.Send(new AdjustVendorOrderItemQuantities { AggregateID = id, ItemsWithQuantities = [new VendorOrderItem("Mint", 4, "bunch", DateTime.UtcNow), new VendorOrderItem("Basil", 4, "bunch", DateTime.UtcNow)] });
        // Placing the order can move its tied location, here from Bar to Patio.
        await f.Send(new PlaceVendorOrder { AggregateID = id, CreatedBy = "buyer", TiedToLocationFriendlyID = "Patio" });

        var record = await f.Wiring.VendorOrders.GetByVendorOrderID(f.Tenant, id);
        Assert.Equal([("Limes", 9m), ("Mint", 4m)], record.Items.Select(i => (i.ItemName, i.Quantity)).Order());
        Assert.Equal(("Placed", true, "Patio", new LocalDate(2026, 1, 2)), (record.Status, record.IsVendorOrderPlaced, record.TiedToLocationFriendlyID, record.OrderDate));
        Assert.Equal(("buyer", "buyer"), (record.CreatedBy, record.UpdatedBy));
    }

    [Fact]
    public async Task An_item_without_vendor_name_or_location_is_rejected()
    {
        var id = await CreateOrder("Fresh", new LocalDate(2026, 1, 3));
        // Each send leaves out one of vendor, item name, location and unit, and each one throws
        // ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new AddItemToVendorOrder { AggregateID = id, ItemName = "Limes", LocationFriendlyID = "Bar", Unit = "case" }));
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new AddItemToVendorOrder { AggregateID = id, Vendor = "Fresh", LocationFriendlyID = "Bar", Unit = "case" }));
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new AddItemToVendorOrder { AggregateID = id, Vendor = "Fresh", ItemName = "Limes", Unit = "case" }));
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new AddItemToVendorOrder { AggregateID = id, Vendor = "Fresh", ItemName = "Limes", LocationFriendlyID = "Bar" }));
        // The record exists from the create but has no items, so none of the rejected adds was
        // stored.
        Assert.Empty((await f.Wiring.VendorOrders.GetByVendorOrderID(f.Tenant, id)).Items);
    }

    [Fact]
    public async Task The_record_queries_tell_placed_from_unplaced_orders_by_date_and_vendor()
    {
        var date = new LocalDate(2026, 2, 10);
        var open = await CreateOrder("Open", date);
        var early = await CreateOrder("Placed", date);
        var late = await CreateOrder("Placed", date);
        // The same vendor on the next day, which the date queries must exclude.
        var otherDay = await CreateOrder("Placed", date.PlusDays(1));
        foreach (var id in new[] { early, late, otherDay })
        {
            await f.Send(new PlaceVendorOrder { AggregateID = id, TiedToLocationFriendlyID = "Bar" });
        }

        Assert.Contains(open, (await f.Wiring.VendorOrders.GetNotPlaced(f.Tenant)).Select(o => o._id));
        Assert.DoesNotContain(open, (await f.Wiring.VendorOrders.GetHistorical(f.Tenant)).Select(o => o._id));
        Assert.Equal(new[] { early, late }.Order(), (await f.Wiring.VendorOrders.GetHistoricalForDate(date, f.Tenant)).Select(o => o._id).Order());
        // Of two placed orders for one vendor on one date, the one created later is returned.
        Assert.Equal(late, (await f.Wiring.VendorOrders.GetLastHistoricalForDateAndVendor(date, f.Tenant, "Placed"))._id);
        // The "Open" order was never placed, so no historical order exists for that vendor.
        Assert.Null(await f.Wiring.VendorOrders.GetLastHistoricalForDateAndVendor(date, f.Tenant, "Open"));
    }

    [Fact]
    public async Task Fulfillment_report_data_lists_the_items_of_one_location_rounded_up()
    {
        var id = await CreateOrder("Fresh", new LocalDate(2026, 1, 4));
        // 2.2 cases at Bar, which the report must round up to 3; the Patio item must be left out
        // of a Bar report.
        await AddToOrder(id, "Limes", 2.2m, "Bar");
        await AddToOrder(id, "Mint", 1, "Patio");
        // The report is built from the aggregate hydrated from its events, not from the read
        // record.
        var order = await AggregateFactory.GetHydratedAggregate<Order>(id, f.Tenant, await f.EventStore());

        var report = new FulfillmentOrderReportData(order, new LocationRecord(Guid.NewGuid(), "Bar"));
        Assert.Equal(("Bar", "Fresh"), (report.LocationFriendlyID, report.VendorName));
        Assert.Equal([("Limes", 3m, "case")], report.Items.Select(i => (i.ItemName, i.OrderQuantity, i.Unit)));
        // A location with no items on the order yields one placeholder line instead of an empty
        // list.
        Assert.Equal("NO ITEMS FOUND IN VENDOR ORDER", new FulfillmentOrderReportData(order, new LocationRecord(Guid.NewGuid(), "Kitchen")).Items.Single().ItemName);
    }
}

/// <summary>The report queries join every ordered item of the tenant to an item type, so they have a tenant of their own.</summary>
public class VendorOrderReportTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    [Fact]
    public async Task Report_data_is_selected_by_date_and_vendor_and_merges_locations()
    {
        var date = new LocalDate(2026, 4, 1);
        // Item types are added so that the report queries have something to join the ordered items
        // to.
        await f.AddItem("Bar", "Limes", vendor: "Fresh");
        await f.AddItem("Patio", "Limes", vendor: "Fresh");
        await f.AddItem("Bar", "Tonic", unit: "bottle", vendor: "Drinks");
        var fresh = Guid.NewGuid();
        var drinks = Guid.NewGuid();
        await f.Send(new CreateVendorOrder { AggregateID = fresh, Vendor = "Fresh", OrderDate = date, TiedToLocationFriendlyID = "Bar" });
        // 2.5 cases at Bar and 1 at Patio merge into a single line of 4 in the Fresh report.
        await f.Send(new AddItemToVendorOrder { AggregateID = fresh, Vendor = "Fresh", ItemName = "Limes", LocationFriendlyID = "Bar", RequestedQuantity = 2.5m, Unit = "case" });
        await f.Send(new AddItemToVendorOrder { AggregateID = fresh, Vendor = "Fresh", ItemName = "Limes", LocationFriendlyID = "Patio", RequestedQuantity = 1, Unit = "case" });
        await f.Send(new CreateVendorOrder { AggregateID = drinks, Vendor = "Drinks", OrderDate = date, TiedToLocationFriendlyID = "Bar" });
        await f.Send(new AddItemToVendorOrder { AggregateID = drinks, Vendor = "Drinks", ItemName = "Tonic", LocationFriendlyID = "Bar", RequestedQuantity = 6, Unit = "bottle" });
        foreach (var id in new[] { fresh, drinks })
        {
            await f.Send(new PlaceVendorOrder { AggregateID = id, TiedToLocationFriendlyID = "Bar" });
        }

        var report = await f.Wiring.VendorOrderReports.GetVendorOrderReportData(date, f.Tenant, "Fresh");
        Assert.Equal([("Fresh", "Limes-case", 4m)], report.VendorOrderRecordItemWithStocks.Select(i => (i.Vendor, i.ItemKey, i.OrderQuantity)));
        // One line per item for the date across both vendors: the merged Limes and the Tonic.
        Assert.Equal(2, (await f.Wiring.VendorOrderReports.GetAllVendorOrderRecordItems(date, f.Tenant)).Length);
        // Selected by order ID instead of by date and vendor.
        var notification = await f.Wiring.VendorOrderReports.GetVendorOrderReportDataForVendorNotification(f.Tenant, drinks);
        Assert.Equal(("Drinks", "Bar", "Tonic"), (notification.VendorName, notification.TiedToLocationFriendlyID, notification.VendorOrderRecordItemWithStocks.Single().ItemName));
        // Both orders share the same date, so that date is the most recent one.
        Assert.Equal(date, await f.Wiring.VendorOrderReports.GetMostRecentVendorOrderDate(f.Tenant));
    }
}
