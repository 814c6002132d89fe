/*
 * Covers the consumption profile and the anomaly context. IntelligenceTests writes item events
 * through the shared fixture and reads them back with the real stream reader and read models.
 * ConsumptionRuleTests feeds ConsumptionProfileCalculator a fixed event list and calls
 * ParLevelCalculator directly, so the rules are checked without a store.
 */
using B3.CQRS.Core.Base;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.Domain.InventoryItem.Events;
using Inventory.Core.Domain.VendorOrder.Commands;
using Inventory.Core.Intelligence.Implementation;
using Inventory.Core.Intelligence.Model;
using NodaTime;
using Item = Inventory.Core.Domain.InventoryItem.Model.InventoryItem;

namespace Inventory.Core.Tests;

public class IntelligenceTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    [Fact]
    public async Task Calculate_finds_steady_consumption_and_the_lead_time_of_a_restock_in_the_item_events()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");
        // Counts start ten days back, recent enough for the reorder event to be counted among the
        // last 90 days.
        var start = DateTime.UtcNow.AddDays(-10);
        DomainEvent Counted(double day, decimal quantity) => new ItemCounted { ID = Guid.NewGuid(), AggregateID = id, Created = start.AddDays(day), Qty = quantity, Unit = "case", LocationFriendlyID = location, CountingSessionID = Guid.NewGuid(), IsFinalSubmitCount = true };
        // Counts fall by 2 a day from 20 to 12, a reorder fires half a day after the last of them,
        // and a recount of 20 comes a day and a half after that.
        await (await f.EventStore()).SaveEvents(typeof(Item), id,
        [
            Counted(0, 20), Counted(1, 18), Counted(2, 16), Counted(3, 14), Counted(4, 12),
            new ItemCountWasBelowReorderPoint { ID = Guid.NewGuid(), AggregateID = id, Created = start.AddDays(4.5), RequiredQuantity = 8, LocationFriendlyID = location, Unit = "case" },
            Counted(6, 20)
        ], f.Tenant);

        var profile = await new ConsumptionProfileCalculator(f.Wiring.EventStreamReader, f.Logger).Calculate(f.Tenant, id, location, $"{location}:Limes,case");

        // Equal daily falls give a Steady pattern with full confidence and no trend.
        Assert.Equal(("Steady", 1m, 2m, 0m), (profile.PatternType, profile.PatternConfidence, profile.AverageDailyConsumption, profile.ConsumptionTrend));
        // The lead time of 1.5 days runs from the reorder at day 4.5 to the restock count at day
        // 6.
        Assert.Equal((6, 6, 1, 1.5m), (profile.CountsAnalyzed, profile.DaysAnalyzed, profile.ReorderEventsLast90Days, Math.Round(profile.EstimatedLeadTimeDays, 2)));
        Assert.Equal($"{location}:Limes,case", profile.FriendlyID);
    }

    [Fact]
    public async Task AssembleContext_gathers_the_baseline_item_counts_peers_orders_and_counter_of_an_anomaly()
    {
        var location = TenantFixture.Unique("Bar");
        // Lemons shares the Fruit group and is expected as the only peer.
        var limes = await f.AddItem(location, "Limes", group: "Fruit", cost: 3.5m, par: 30);
        var lemons = await f.AddItem(location, "Lemons", group: "Fruit");
        await f.Count(lemons, location, 8);
        await f.Count(limes, location, 20, by: "ann");
        // ann counts 20 and then bob counts 12, so bob is the latest counter, with one count, and
        // not the usual one.
        await f.Count(limes, location, 12, by: "bob");
        var friendlyID = Item.GetFriendlyID(location, "Limes", "case");
        // The baseline is saved under the same friendly ID as the anomaly, so the assembler can
        // find it.
        await f.Wiring.BaselineWriter.SaveBaseline(new AnomalyDetectionBaseline { InventoryItemFriendlyID = friendlyID, LocationFriendlyID = location }, f.Tenant);
        var order = Guid.NewGuid();
        await f.Send(new CreateVendorOrder { AggregateID = order, Vendor = "Fresh", OrderDate = new LocalDate(2026, 1, 1), TiedToLocationFriendlyID = location });
        await f.Send(new PlaceVendorOrder { AggregateID = order, TiedToLocationFriendlyID = location });
        var anomaly = new DetectedAnomaly { InventoryItemFriendlyID = friendlyID, LocationFriendlyID = location, OccurredAt = DateTime.UtcNow, Severity = "High", Status = "New" };
        await f.Wiring.AnomalyWriter.SaveAnomaly(anomaly, f.Tenant);
        var assembler = new AnomalyContextAssembler(f.Wiring.Anomalies, f.Wiring.Baselines, f.Wiring.CountHistories, f.Wiring.InventoryItemTypes,
            f.Wiring.CurrentStocks, f.Wiring.VendorOrders, f.Wiring.EventStreamReader, f.Logger);

        var context = await assembler.AssembleContext(f.Tenant, anomaly._id);

        Assert.NotNull(context.Baseline);
        Assert.Equal(("Limes", "case", 3.5m, 30m), (context.ItemName, context.Unit, context.UnitCost, context.CurrentParQuantity));
        // Recent counts come newest first.
        Assert.Equal([12m, 20m], context.RecentCounts.Select(c => c.Quantity));
        // 28 equals the 8-unit fall from 20 to 12 at a unit cost of 3.5.
        Assert.Equal(28m, context.EstimatedFinancialImpact);
        Assert.Equal([("Lemons", 8m)], context.PeerItemMovements.Select(p => (p.ItemName, p.CurrentQuantity)));
        // The Fresh order placed in this test is expected to be marked as near the anomaly date.
        Assert.Contains(context.VendorOrderCorrelations, c => c.VendorName == "Fresh" && c.IsNearAnomalyDate);
        Assert.Equal(("bob", 1, false), (context.CounterContext.UserID, context.CounterContext.TotalCountsForThisItem, context.CounterContext.IsUsualCounter));
        // An unknown anomaly ID gives null.
        Assert.Null(await assembler.AssembleContext(f.Tenant, Guid.NewGuid()));
    }
}

/// <summary>The rules of the consumption profile and the par suggestion, over event lists made here.</summary>
public class ConsumptionRuleTests
{
    /// <summary>
    /// Serves a fixed event list, and the other reads throw, so Calculate must need only
    /// ReadInventoryItemEvents.
    /// </summary>
    private class ListedEvents(List<InventoryEventWrapper> events) : IEventStreamReader
    {
        public Task<List<InventoryEventWrapper>> ReadInventoryItemEvents(string tenantCode, Guid inventoryItemID, CancellationToken cancellationToken) => Task.FromResult(events);
        public Task<Dictionary<Guid, List<InventoryEventWrapper>>> ReadLocationEvents(string tenantCode, Guid locationID, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<List<InventoryEventWrapper>> ReadEventsSince(string tenantCode, Guid inventoryItemID, long lastEventNumber, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    /// <summary>
    /// Lays the counts one day apart, ending one day before now.
    /// </summary>
    private static Task<ConsumptionProfile> Profile(params decimal[] dailyCounts)
    {
        var start = DateTime.UtcNow.AddDays(-dailyCounts.Length);
        var events = dailyCounts.Select((q, i) => new InventoryEventWrapper { EventType = "ItemCounted", IsFinalSubmitCount = true, Quantity = q, Created = start.AddDays(i) }).ToList();
        return new ConsumptionProfileCalculator(new ListedEvents(events), new RecordingLogger()).Calculate("t", Guid.NewGuid(), "Bar", "Bar:Limes");
    }

    [Fact]
    public async Task The_pattern_is_trending_erratic_or_insufficient_by_the_spread_and_slope_of_the_daily_use()
    {
        // Falls of 2, 3, 4 and 5 grow steadily, which is Trending; falls alternating between 1 and
        // 9 are Erratic.
        Assert.Equal("Trending", (await Profile(100, 98, 95, 91, 86)).PatternType);
        Assert.Equal("Erratic", (await Profile(100, 99, 90, 89, 80, 79)).PatternType);
        // A rise from 8 to 20 is a restock, leaving two falls of 2. With that little data the
        // pattern is Insufficient, and one count alone is too.
        var restocks = await Profile(10, 8, 20, 18);
        Assert.Equal(("Insufficient", 2m, 2.0m), (restocks.PatternType, restocks.AverageDailyConsumption, restocks.EstimatedLeadTimeDays));
        Assert.Equal(("Insufficient", 1), ((await Profile(5)).PatternType, (await Profile(5)).CountsAnalyzed));
        // No events give no profile.
        Assert.Null(await new ConsumptionProfileCalculator(new ListedEvents([]), new RecordingLogger()).Calculate("t", Guid.NewGuid(), "Bar", "Bar:Limes"));
    }

    [Fact]
    public void ComputeSuggestion_sets_reorder_point_and_par_from_use_lead_time_and_spread()
    {
        var profile = new ConsumptionProfile { InventoryItemFriendlyID = "Bar:Limes", PatternType = "Steady", AverageDailyConsumption = 3, EstimatedLeadTimeDays = 2, ConsumptionStdDev = 1, CurrentParQuantity = 20, CurrentReorderPoint = 6 };

        var suggestion = new ParLevelCalculator().ComputeSuggestion(profile, 2);

        // A current par of 20 over the suggested 15 leaves 5 excess units; at the second argument
        // of 2 each, that is 10 a month and 120 a year.
        Assert.Equal((9m, 15m, 5m, 10m, 120m), (suggestion.SuggestedReorderPoint, suggestion.SuggestedParQuantity, suggestion.ExcessInventoryUnits, suggestion.EstimatedMonthlySavings, suggestion.EstimatedAnnualSavings));
        profile.CurrentParQuantity = 10;
        // A suggestion above the current par gives no excess rather than a negative one.
        Assert.Equal(0m, new ParLevelCalculator().ComputeSuggestion(profile, 2).ExcessInventoryUnits);
        profile.PatternType = "Insufficient";
        // Insufficient data keeps the current par and reorder point.
        Assert.Equal((10m, 6m), (new ParLevelCalculator().ComputeSuggestion(profile, 2).SuggestedParQuantity, new ParLevelCalculator().ComputeSuggestion(profile, 2).SuggestedReorderPoint));
        var slow = new ParLevelCalculator().ComputeSuggestion(new ConsumptionProfile { PatternType = "Steady", AverageDailyConsumption = 0.4m, EstimatedLeadTimeDays = 0.5m }, 1);
        // Slow, fractional use still gives whole-unit suggestions of 1 and 2.
        Assert.Equal((1m, 2m), (slow.SuggestedReorderPoint, slow.SuggestedParQuantity));
    }
}
