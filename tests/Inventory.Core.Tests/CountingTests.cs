/*
 * Drives counting end to end through the shared TenantFixture: single counts, counting sessions
 * and whole-location final submissions, then checks the read models and aggregates they leave
 * behind. Each test uses a unique location name, so tests sharing the fixture's tenant never see
 * each other's stock, counts or orders. Session rehydrates a counting session from the event
 * store. Counted builds one line of a submission, with its quantity as display text, and
 * NoProgress discards progress reports.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.Configuration;
using Inventory.Core.Contracts;
using Inventory.Core.Domain;
using Inventory.Core.Domain.CountingSession.Commands;
using Inventory.Core.Domain.CountingSession.Model;
using Inventory.Core.Domain.InventoryItem.Commands;
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Model;
using NodaTime;

namespace Inventory.Core.Tests;

public class CountingTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    private async Task<CountingSession> Session(Guid id) =>
        await AggregateFactory.GetHydratedAggregate<CountingSession>(id, f.Tenant, await f.EventStore());

    private static CountItemModel Counted(Guid sessionID, Guid itemID, string name, string quantity, bool isPartial = false) =>
        new(sessionID, itemID) { ItemName = name, Unit = "case", ItemQuantityDisplayString = quantity, IsPartialCount = isPartial };

    private class NoProgress : IProgress<(string message, int percent)>
    {
        public void Report((string message, int percent) value) { }
    }

    [Fact]
    public async Task CountItem_keeps_a_temporary_count_until_the_final_count_writes_stock_and_history()
    {
        var location = TenantFixture.Unique("Bar");
        var at = new LocationRecord { LocationName = location };
        // Par 10 and reorder point 4 drive the on-order figures below.
        var id = await f.AddItem(location, "Limes", par: 10, reorderPoint: 4);

        // A non-final count sits in the temporary counts and creates no current stock.
        await f.Count(id, location, 6, isFinal: false);
        Assert.Equal(6, (await f.Wiring.TemporaryCounts.GetInventoryItemLastCountByLocation(at, f.Tenant)).Single().Qty);
        Assert.Empty(await f.Wiring.CurrentStocks.GetCurrentStockByLocation(at, f.Tenant));

        // The final count of 4 sets on hand and last counted to 4, orders 6 to reach par 10,
        // writes history and clears the temporary count.
        await f.Count(id, location, 4);
        var stock = (await f.Wiring.CurrentStocks.GetCurrentStockByLocation(at, f.Tenant)).Single();
        Assert.Equal((4m, 4m, 6m), (stock.QuantityOnHand, stock.QuantityLastCounted, stock.QuantityOnOrder));
        Assert.Equal(4, (await f.Wiring.CountHistories.GetMostCurrentByItemByLocation("Limes", at, f.Tenant)).Qty);
        Assert.Empty(await f.Wiring.TemporaryCounts.GetInventoryItemLastCountByLocation(at, f.Tenant));

        // 5 is above the reorder point, so nothing stays on order.
        await f.Count(id, location, 5);
        Assert.Equal(0, (await f.Wiring.CurrentStocks.GetCurrentStockByLocation(at, f.Tenant)).Single().QuantityOnOrder);
    }

    [Fact]
    public async Task A_count_with_no_counting_session_or_a_negative_quantity_is_rejected()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");

        // An empty session ID and a negative quantity are each rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => f.Send(new CountItem { AggregateID = id, Qty = 1, Unit = "case", LocationFriendlyID = location, CountingSessionID = Guid.Empty }));
        await Assert.ThrowsAsync<ArgumentException>(() => f.Count(id, location, -1));
        // The stream still holds one event, so neither rejected command wrote anything.
        Assert.Single(await (await f.EventStore()).LoadRawEventsFor<Domain.InventoryItem.Model.InventoryItem>(id, f.Tenant, default));
    }

    [Fact]
    public async Task Counting_sessions_start_abandon_and_record_an_error_when_completed_unstarted()
    {
        var started = Guid.NewGuid();
        // The platform is expected back trimmed to web.
        await f.Wiring.CountingService.StartCountingSession(f.Tenant, new StartCountingSession { AggregateID = started, CreatedBy = "counter", LocationFriendlyID = "Bar", Platform = " web " }, null);
        var session = await Session(started);
        Assert.Equal((CountingSessionStatus.InProgress, "Bar", "web", "counter"), (session.Status, session.LocationFriendlyID, session.Platform, session.CountedBy));

        // Abandoning keeps the count given in the command as ItemsCountedTotal.
        await f.Send(new AbandonCountingSession { AggregateID = started, Reason = "closing", ItemsCountedBeforeAbandonment = 3 });
        Assert.Equal((CountingSessionStatus.Abandoned, 3), ((await Session(started)).Status, (await Session(started)).ItemsCountedTotal));

        var neverStarted = Guid.NewGuid();
        // Completing a session that was never started records an error on the aggregate instead of
        // throwing: there is no completion time, and the status is something other than Completed.
        await f.Send(new CompleteCountingSession { AggregateID = neverStarted, LocationFriendlyID = "Bar", ItemsCountedTotal = 2 });
        session = await Session(neverStarted);
        Assert.Equal(((DateTime?)null, Constants.ERR_COUNTING_SESSION_NOT_STARTED), (session.CompletedAt, session.ErrorMessage));
        Assert.NotEqual(CountingSessionStatus.Completed, session.Status);
        Assert.True(session.HasError);
        // An empty platform is refused with ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => f.Send(new StartCountingSession { AggregateID = Guid.NewGuid(), LocationFriendlyID = "Bar", Platform = "" }));
    }

    [Fact]
    public async Task SubmitFinalCountsForLocation_replaces_stock_makes_and_places_vendor_orders_and_completes_the_session()
    {
        var location = TenantFixture.Unique("Bar");
        // ByLocation mode is what lets the orders made here be placed at once.
        await f.EstablishLocation(location, VendorOrderNotificationModes.ByLocation);
        var limes = await f.AddItem(location, "Limes", par: 10, reorderPoint: 4, vendor: "Fresh");
        var mint = await f.AddItem(location, "Mint", par: 5, reorderPoint: 2, vendor: "Fresh");
        var tonic = await f.AddItem(location, "Tonic", par: 8, reorderPoint: 3, vendor: "Drinks");
        var partial = await f.AddItem(location, "Napkins", vendor: "Paper");
        var uncounted = await f.AddItem(location, "Straws", vendor: "Paper");
        var old = await f.AddItem(location, "Retired", vendor: "Paper");
        // Retired gets current stock before the submission and Napkins gets a temporary count;
        // both are gone afterwards.
        await f.Count(old, location, 1);
        await f.Count(partial, location, 2, isFinal: false);
        var sessionID = Guid.NewGuid();
        await f.Wiring.CountingService.StartCountingSession(f.Tenant, new StartCountingSession { AggregateID = sessionID, LocationFriendlyID = location, Platform = "web" }, null);

        var submitted = new DateTime(2026, 3, 4, 22, 0, 0, DateTimeKind.Utc);
        // Limes at 3 and Tonic at 1 fall to their reorder points, while Mint's "5." parses as 5
        // and stays above its point. The partial Napkins line and the blank Straws line change no
        // stock.
        await f.Wiring.CountingService.SubmitFinalCountsForLocation(f.Tenant, new SubmitFinalCountsRequest
        {
            LocationFriendlyID = location, CountingSessionID = sessionID, DateOfSubmission = submitted, SubmittedBy = "counter",
            Items = [Counted(sessionID, limes, "Limes", "3"), Counted(sessionID, mint, "Mint", "5."), Counted(sessionID, tonic, "Tonic", "1"),
                     Counted(sessionID, partial, "Napkins", "1", isPartial: true), Counted(sessionID, uncounted, "Straws", "")]
        }, null, new NoProgress());

        var at = new LocationRecord { LocationName = location };
        var stock = (await f.Wiring.CurrentStocks.GetCurrentStockByLocation(at, f.Tenant)).ToDictionary(s => s.InventoryItemName);
        // Stock is replaced per location: only the three counted lines remain, and Retired's
        // earlier stock is dropped.
        Assert.Equal(["Limes", "Mint", "Tonic"], stock.Keys.Order());
        // Limes orders 7 to reach par 10, while Mint at par orders nothing.
        Assert.Equal((3m, 7m, 0m), (stock["Limes"].QuantityOnHand, stock["Limes"].QuantityOnOrder, stock["Mint"].QuantityOnOrder));
        Assert.Empty(await f.Wiring.TemporaryCounts.GetInventoryItemLastCountByLocation(at, f.Tenant));
        // The blank Straws quantity is logged as an error instead of stopping the submission.
        Assert.Contains(f.Logger.Errors, e => e.Contains("'Straws' has null quantity"));

        // Orders are looked up by the date of the 22:00 UTC submission and kept to this test's
        // location.
        var orders = (await f.Wiring.VendorOrders.GetHistoricalForDate(new LocalDate(2026, 3, 4), f.Tenant)).Where(o => o.TiedToLocationFriendlyID == location).ToDictionary(o => o.Vendor);
        Assert.Equal(["Drinks", "Fresh"], orders.Keys.Order());
        // There is one order per vendor: Fresh carries only Limes, Drinks only Tonic (7 to reach
        // par 8), and Paper gets none.
        Assert.Equal([("Limes", 7m, "case")], orders["Fresh"].Items.Select(i => (i.ItemName, i.Quantity, i.Unit)));
        Assert.Equal([("Tonic", 7m, "case")], orders["Drinks"].Items.Select(i => (i.ItemName, i.Quantity, i.Unit)));
        Assert.All(orders.Values, o => Assert.Equal("Placed", o.Status));

        var session = await Session(sessionID);
        // All five lines count toward the session total, including the partial and blank ones.
        Assert.Equal((CountingSessionStatus.Completed, 5, false), (session.Status, session.ItemsCountedTotal, session.HasError));
    }

    [Fact]
    public async Task Orders_of_a_location_that_is_not_automated_are_left_unplaced_and_reused_the_same_day()
    {
        var location = TenantFixture.Unique("Bar");
        // ByVendorOrder mode leaves orders unplaced.
        await f.EstablishLocation(location, VendorOrderNotificationModes.ByVendorOrder);
        var limes = await f.AddItem(location, "Limes", par: 10, reorderPoint: 4, vendor: "Slow");
        var lemons = await f.AddItem(location, "Lemons", par: 10, reorderPoint: 4, vendor: "Slow");
        var submitted = new DateTime(2026, 5, 6, 9, 0, 0, DateTimeKind.Utc);

        // Two separate sessions on the same day each count one item at 1 against par 10.
        foreach (var (item, name) in new[] { (limes, "Limes"), (lemons, "Lemons") })
        {
            var sessionID = Guid.NewGuid();
            await f.Wiring.CountingService.SubmitFinalCountsForLocation(f.Tenant, new SubmitFinalCountsRequest
            {
                LocationFriendlyID = location, CountingSessionID = sessionID, DateOfSubmission = submitted, SubmittedBy = "counter",
                Items = [Counted(sessionID, item, name, "1")]
            }, null, new NoProgress());
        }

        // Both submissions land in one Active order for vendor Slow, with each item ordering 9.
        var order = (await f.Wiring.VendorOrders.GetNotPlaced(f.Tenant)).Single(o => o.TiedToLocationFriendlyID == location);
        Assert.Equal([("Lemons", 9m), ("Limes", 9m)], order.Items.Select(i => (i.ItemName, i.Quantity)).Order());
        Assert.Equal("Active", order.Status);
    }
}
