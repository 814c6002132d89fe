/*
 * Integration tests of the anomaly-detection engine, its event-stream reader and its report, run
 * through a shared TenantFixture. The fixture supplies the wiring, one tenant, and helpers to add
 * items, establish locations and record counts. Each test makes its own uniquely named location,
 * so its per-item assertions see only its own items. Tenant-wide calls (baseline initialization,
 * event processing, reports) still see every test's data, so those assertions use Contains or a
 * narrow time window.
 */
using System.Text.Json;
using B3.CQRS.Core.EventStore;
using Inventory.Core.AnomalyDetection.Model.Enums;
using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.Domain.InventoryItem.Events;
using Item = Inventory.Core.Domain.InventoryItem.Model.InventoryItem;

namespace Inventory.Core.Tests;

/// <summary>
/// IClassFixture gives all tests in this class one fixture instance, and with it one tenant.
/// </summary>
public class AnomalyDetectionTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    /// <summary>An item with three identical final counts a few seconds apart: a duplicate count.</summary>
    private async Task<(Guid ID, string FriendlyID, string Location)> DoubleSubmittedItem()
    {
        var location = TenantFixture.Unique("Bar");
        var id = await f.AddItem(location, "Limes");
        // Three counts of the same quantity are what the duplicate detector is expected to flag.
        for (var i = 0; i < 3; i++)
        {
            await f.Count(id, location, 6);
        }
        // The unit "case" must match the unit AddItem gives by default, which the last test also
        // reads back from the event stream.
        return (id, Item.GetFriendlyID(location, "Limes", "case"), location);
    }

    [Fact]
    public async Task AnalyzeInventoryItem_saves_a_baseline_and_the_anomalies_that_the_detectors_find()
    {
        var item = await DoubleSubmittedItem();

        var anomalies = await f.Wiring.AnomalyEngine.AnalyzeInventoryItem(f.Tenant, item.FriendlyID, item.Location, default);

        // Exactly one anomaly is expected: three identical counts produce one Medium duplicate
        // finding, not one finding for each pair.
        var duplicate = Assert.Single(anomalies);
        Assert.Equal(("DuplicateCountDetector", "Medium", item.Location), (duplicate.AnomalyType, duplicate.Severity, duplicate.LocationFriendlyID));
        // The returned anomaly must also be stored, and be the only one stored for this item.
        Assert.Equal([duplicate._id], (await f.Wiring.Anomalies.GetAnomaliesByItemFriendlyID(f.Tenant, item.FriendlyID)).Select(a => a._id));
        var baseline = await f.Wiring.Baselines.GetBaseline(f.Tenant, item.Location, item.FriendlyID);
        // The baseline reports four counts analyzed but a quantity sample size of three; the
        // uncounted item in the next test reports 1, so both figures are pinned here.
        Assert.Equal(4, baseline.TotalCountsAnalyzed);
        Assert.Equal(3, JsonSerializer.Deserialize<JsonElement>(baseline.QuantityStatsJSON).GetProperty("SampleSize").GetInt32());
    }

    [Fact]
    public async Task Baselines_are_initialized_for_the_tenant_and_its_events_processed_against_them()
    {
        var item = await DoubleSubmittedItem();
        var quiet = await f.AddItem(TenantFixture.Unique("Bar"), "Mint");
        var progress = new List<string>();

        // SyncProgress puts each message in the list before Report returns, so the count checked
        // below is complete when the assertion runs.
        await f.Wiring.AnomalyEngine.InitializeBaselinesForTenant(f.Tenant, new SyncProgress(progress.Add), default);
        // This processes the whole tenant, so the result may hold other tests' anomalies; hence
        // Contains below rather than an exact match.
        var processed = await f.Wiring.AnomalyEngine.ProcessTenantEvents(f.Tenant, default);

        Assert.NotNull(await f.Wiring.Baselines.GetBaseline(f.Tenant, item.Location, item.FriendlyID));
        // The quiet item's location and friendly ID are read back from its item type record rather
        // than rebuilt.
        var quietType = await f.Wiring.InventoryItemTypes.GetByID(quiet, f.Tenant);
        Assert.Equal(1, (await f.Wiring.Baselines.GetBaseline(f.Tenant, quietType.LocationFriendlyID, quietType.FriendlyID)).TotalCountsAnalyzed);
        Assert.Contains(processed, a => a.InventoryItemFriendlyID == item.FriendlyID && a.AnomalyType == "DuplicateCountDetector");
        // Baseline initialization for the tenant reports exactly two progress messages.
        Assert.Equal(2, progress.Count);
    }

    [Fact]
    public async Task The_tenant_report_is_written_as_JSON_or_Markdown_and_no_other_format()
    {
        var location = TenantFixture.Unique("Report");
        var when = new DateTime(2025, 6, 1, 12, 30, 0, DateTimeKind.Utc);
        // Two High and one Low, so the report's counts by severity can be checked against known
        // numbers.
        foreach (var severity in new[] { "High", "High", "Low" })
        {
            // Anomalies are saved directly through the writer, without the detectors, so their
            // severity, time and text are fixed.
            await f.Wiring.AnomalyWriter.SaveAnomaly(new DetectedAnomaly
            {
                LocationFriendlyID = location, InventoryItemFriendlyID = $"{location}:Limes,case", Severity = severity,
                AnomalyType = "InventoryDropDetector", Description = "Dropped | by half", OccurredAt = when, Status = "New"
            }, f.Tenant);
        }

        // The window runs one hour on either side of the fixed time, and a total of 3 holds only
        // while no other anomaly of the tenant falls inside it.
        var json = JsonSerializer.Deserialize<JsonElement>(await f.Wiring.AnomalyEngine.GenerateTenantReport(f.Tenant, when.AddHours(-1), when.AddHours(1), ReportFormat.JSON, default));
        Assert.Equal((f.Tenant, 3), (json.GetProperty("TenantCode").GetString(), json.GetProperty("TotalAnomalies").GetInt32()));
        // Critical is read as 0, so a severity with no anomalies still appears in the counts.
        Assert.Equal((2, 1, 0), (json.GetProperty("AnomaliesBySeverity").GetProperty("High").GetInt32(), json.GetProperty("AnomaliesBySeverity").GetProperty("Low").GetInt32(), json.GetProperty("AnomaliesBySeverity").GetProperty("Critical").GetInt32()));
        Assert.Equal(location, json.GetProperty("Anomalies")[0].GetProperty("LocationFriendlyID").GetString());

        var markdown = await f.Wiring.AnomalyEngine.GenerateTenantReport(f.Tenant, when.AddHours(-1), when.AddHours(1), ReportFormat.Markdown, default);
        Assert.Contains($"# Anomaly report for {f.Tenant}", markdown);
        Assert.Contains("| High | 2 |", markdown);
        // A row shows the time to the minute, severity, type, location, item and description, with
        // the pipe in the description escaped by a backslash so it stays inside its table cell.
        Assert.Contains($"| 2025-06-01 12:30 | Low | InventoryDropDetector | {location} | {location}:Limes,case | Dropped \\| by half |", markdown);
        // A ReportFormat value outside the defined ones throws ArgumentException rather than
        // falling back to a default format.
        await Assert.ThrowsAsync<ArgumentException>(() => f.Wiring.AnomalyEngine.GenerateTenantReport(f.Tenant, when, when, (ReportFormat)7, default));
    }

    [Fact]
    public async Task The_event_stream_is_read_per_item_since_an_event_number_and_per_location()
    {
        var location = TenantFixture.Unique("Bar");
        var locationID = await f.EstablishLocation(location);
        // Par 10 with a count of 3 below the reorder point of 4 is what yields the third event
        // checked below.
        var limes = await f.AddItem(location, "Limes", par: 10, reorderPoint: 4);
        var mint = await f.AddItem(location, "Mint");
        await f.AddItem(TenantFixture.Unique("Patio"), "Limes");
        await f.Count(limes, location, 3, by: "counter");

        var events = await f.Wiring.EventStreamReader.ReadInventoryItemEvents(f.Tenant, limes, default);
        // A count below the reorder point adds ItemCountWasBelowReorderPoint after ItemCounted,
        // with RequiredQuantity 10 − 3 = 7.
        Assert.Equal(["ItemAdded", "ItemCounted", "ItemCountWasBelowReorderPoint"], events.Select(e => e.EventType));
        // Event numbers start at 1 and rise by one per event of the item's stream.
        Assert.Equal([1L, 2L, 3L], events.Select(e => e.EventNumber));
        Assert.Equal((3m, "case", true, "counter", 7m), (events[1].Quantity, events[1].Unit, events[1].IsFinalSubmitCount, events[1].UserID, events[2].RequiredQuantity));

        // Reading since event number 1 leaves that event out and returns only the two after it.
        Assert.Equal(["ItemCounted", "ItemCountWasBelowReorderPoint"], (await f.Wiring.EventStreamReader.ReadEventsSince(f.Tenant, limes, 1, default)).Select(e => e.EventType));
        // Location events come back grouped by item ID: the uncounted Mint is included, while the
        // Limes item at the other location is not.
        var byItem = await f.Wiring.EventStreamReader.ReadLocationEvents(f.Tenant, locationID, default);
        Assert.Equal(new[] { limes, mint }.Order(), byItem.Keys.Order());
        Assert.Equal(3, byItem[limes].Count);
    }
}

/// <summary>Reports progress as it comes, unlike Progress&lt;T&gt;, which posts it later.</summary>
public class SyncProgress(Action<string> report) : IProgress<string>
{
    /// <summary>
    /// Calls the delegate on the caller's thread before returning.
    /// </summary>
    public void Report(string value) => report(value);
}
