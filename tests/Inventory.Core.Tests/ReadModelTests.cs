/*
 * Checks the read model query and write handlers directly against one tenant database that the
 * class shares. It covers item types, stock and count history, anomalies, anomaly baselines and
 * consumption profiles. Rows are either produced by sending commands through the fixture or
 * written by the handlers, and each query must then return exactly the rows its filter selects.
 * Other tests in the class write to the same tenant, so counts over the whole tenant are checked
 * only as lower bounds.
 */
using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.Domain.InventoryItem.ReadModel;
using Inventory.Core.Domain.Location.ReadModel;
using Inventory.Core.Intelligence.Model;
using Inventory.Core.Intelligence.ReadModel;

namespace Inventory.Core.Tests;

public class ReadModelTests(TenantFixture f) : IClassFixture<TenantFixture>
{
    /// <summary>
    /// Builds an unsaved anomaly with a fixed type, status and description. Only the item,
    /// severity, time and location vary between tests.
    /// </summary>
    private static DetectedAnomaly Anomaly(string item, string severity, DateTime occurredAt, string location = "Bar") => new()
    {
        InventoryItemFriendlyID = item, LocationFriendlyID = location, Severity = severity, OccurredAt = occurredAt,
        AnomalyType = "Test", Status = "New", Description = "test"
    };

    [Fact]
    public async Task Item_type_queries_find_items_by_id_column_location_group_and_friendly_id()
    {
        var location = TenantFixture.Unique("Bar");
        var (name, group) = (TenantFixture.Unique("Limes"), TenantFixture.Unique("Fruit"));
        var limes = await f.AddItem(location, name, group: group);
        // The same name and group at a second location, so the group and name queries find two
        // rows while the location query finds one.
        await f.AddItem(TenantFixture.Unique("Patio"), name, group: group);
        var repository = await f.Repository<InventoryItemType>();
        // Rows written straight to the repository, one with an empty location and one with none.
        // They test the flag that also returns items without a location.
        var blank = new InventoryItemType { _id = Guid.NewGuid(), Name = "Ice", Unit = "bag", LocationFriendlyID = "" };
        var none = new InventoryItemType { _id = Guid.NewGuid(), Name = "Salt", Unit = "bag", LocationFriendlyID = null };
        await repository.Create(blank);
        await repository.Create(none);
        var queries = f.Wiring.InventoryItemTypes;
        var at = new LocationRecord { LocationName = location };

        Assert.Equal(name, (await queries.GetByID(limes, f.Tenant)).Name);
        Assert.Equal([limes], (await queries.GetByLocation(at, f.Tenant)).Select(t => t._id));
        // Passing true adds both location-less rows to the location's own item; both sides are
        // ordered, so sequence does not matter.
        Assert.Equal(new[] { limes, blank._id, none._id }.Order(), (await queries.GetByLocation(at, f.Tenant, true)).Select(t => t._id).Order());
        Assert.Equal(2, (await queries.GetByGroupName(group, f.Tenant)).Count());
        Assert.Equal(2, (await queries.GetBy("Name", name, f.Tenant)).Count());
        // The friendly ID ends in ",case" because AddItem defaults the unit to "case".
        Assert.Equal(limes, (await queries.GetByFriendlyID($"{location}:{name},case", f.Tenant))._id);
        Assert.Null(await queries.GetByFriendlyID($"{location}:Lemons,case", f.Tenant));
        // Expects at least the four rows written here, since other tests in the class may have
        // added more.
        Assert.True((await queries.GetAll(f.Tenant)).Count() >= 4);
    }

    [Fact]
    public async Task Stock_and_count_history_queries_keep_to_the_location_and_the_latest_count()
    {
        var location = TenantFixture.Unique("Bar");
        var limes = await f.AddItem(location, "Limes");
        var elsewhere = TenantFixture.Unique("Patio");
        // A count at another location, which the location queries below must leave out.
        await f.Count(await f.AddItem(elsewhere, "Limes"), elsewhere, 1);
        await f.Count(limes, location, 7);
        // A second count at the same location, so stock must show the latest value, 5, while
        // history keeps both counts.
        await f.Count(limes, location, 5);
        var at = new LocationRecord { LocationName = location };

        Assert.Equal(5, (await f.Wiring.CurrentStocks.GetCurrentStockByLocation(at, f.Tenant)).Single().QuantityOnHand);
        Assert.True((await f.Wiring.CurrentStocks.GetCurrentStock(f.Tenant)).Count() >= 2);
        Assert.Equal(2, (await f.Wiring.CountHistories.GetByLocation(at, f.Tenant)).Count());
        // Looked up by item name within the location, and returns the newest count.
        Assert.Equal(5, (await f.Wiring.CountHistories.GetMostCurrentByItemByLocation("Limes", at, f.Tenant)).Qty);
        Assert.Null(await f.Wiring.CountHistories.GetMostCurrentByItemByLocation("Lemons", at, f.Tenant));
    }

    [Fact]
    public async Task Anomaly_write_handler_saves_resolves_updates_and_deletes_what_the_queries_find()
    {
        var item = TenantFixture.Unique("Bar:Limes");
        var now = DateTime.UtcNow;
        // Two anomalies for one item, one day and twenty days old, plus a third for the same item
        // at another location, one hour old.
        var high = Anomaly(item, "High", now.AddDays(-1));
        var critical = Anomaly(item, "Critical", now.AddDays(-20));
        var low = Anomaly(item, "Low", now.AddHours(-1), TenantFixture.Unique("Patio"));
        foreach (var anomaly in new[] { high, critical, low })
        {
            await f.Wiring.AnomalyWriter.SaveAnomaly(anomaly, f.Tenant);
        }
        var queries = f.Wiring.Anomalies;

        // SaveAnomaly fills in the tenant code on the saved row.
        Assert.Equal(f.Tenant, (await queries.GetByID(f.Tenant, high._id)).TenantCode);
        Assert.Equal(3, (await queries.GetAnomaliesByItemFriendlyID(f.Tenant, item)).Count());
        Assert.Equal([low._id], (await queries.GetAnomaliesByLocation(f.Tenant, low.LocationFriendlyID)).Select(a => a._id));
        Assert.Contains(critical._id, (await queries.GetAnomaliesBySeverity(f.Tenant, "Critical")).Select(a => a._id));
        // The window from two days ago to now takes the one-hour-old and one-day-old anomalies. It
        // leaves out the one that is twenty days old.
        Assert.Equal(new[] { low._id, high._id }.Order(), (await queries.GetAnomaliesByDateRange(f.Tenant, now.AddDays(-2), now)).Where(a => a.InventoryItemFriendlyID == item).Select(a => a._id).Order());
        // Over the last seven days only the High anomaly qualifies, because the Critical one falls
        // outside the window.
        Assert.Equal([high._id], (await queries.GetRecentHighSeverityAnomalies(f.Tenant, 7)).Where(a => a.InventoryItemFriendlyID == item).Select(a => a._id));

        await f.Wiring.AnomalyWriter.ResolveAnomaly(f.Tenant, high._id, "manager", "counted again");
        // A status change that is not a resolution, so this anomaly stays in the unresolved list.
        await f.Wiring.AnomalyWriter.UpdateAnomalyStatus(f.Tenant, low._id, "InProgress");
        var unresolved = (await queries.GetUnresolvedAnomalies(f.Tenant)).Select(a => a._id).ToList();
        Assert.Equal((false, true, true), (unresolved.Contains(high._id), unresolved.Contains(low._id), unresolved.Contains(critical._id)));
        Assert.Equal(("Resolved", "manager"), ((await queries.GetByID(f.Tenant, high._id)).Status, (await queries.GetByID(f.Tenant, high._id)).ResolvedBy));
        // Resolving an ID that does not exist throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => f.Wiring.AnomalyWriter.ResolveAnomaly(f.Tenant, Guid.NewGuid(), "manager", ""));

        // The anomaly was resolved after `now` was taken, so a cutoff of `now` keeps it; a cutoff
        // one minute later removes it.
        await f.Wiring.AnomalyWriter.DeleteOldResolvedAnomalies(f.Tenant, now);
        Assert.NotNull(await queries.GetByID(f.Tenant, high._id));
        await f.Wiring.AnomalyWriter.DeleteOldResolvedAnomalies(f.Tenant, DateTime.UtcNow.AddMinutes(1));
        await f.Wiring.AnomalyWriter.DeleteAnomaly(f.Tenant, low._id);
        // With the resolved anomaly purged and the Patio one deleted, only the Critical anomaly is
        // left for the item.
        Assert.Equal([critical._id], (await queries.GetAnomaliesByItemFriendlyID(f.Tenant, item)).Select(a => a._id));
    }

    [Fact]
    public async Task Saving_a_baseline_replaces_the_one_with_the_same_item_and_the_queries_find_it()
    {
        var location = TenantFixture.Unique("Bar");
        var first = new AnomalyDetectionBaseline { InventoryItemFriendlyID = $"{location}:Limes,case", LocationFriendlyID = location, TotalCountsAnalyzed = 1, LastCountDate = DateTime.UtcNow.AddDays(-40) };
        await f.Wiring.BaselineWriter.SaveBaseline(first, f.Tenant);
        // The creation date of the first save is kept so that the replacement can be checked
        // against it.
        var created = (await f.Wiring.Baselines.GetBaseline(f.Tenant, location, first.InventoryItemFriendlyID)).DateCreated;
        // A new object with the same item and location replaces the saved baseline. It keeps the
        // old ID and creation date and takes the new count of 2.
        await f.Wiring.BaselineWriter.SaveBaseline(new AnomalyDetectionBaseline { InventoryItemFriendlyID = first.InventoryItemFriendlyID, LocationFriendlyID = location, TotalCountsAnalyzed = 2, LastCountDate = DateTime.UtcNow.AddDays(-40) }, f.Tenant);
        var other = new AnomalyDetectionBaseline { InventoryItemFriendlyID = $"{location}:Mint,case", LocationFriendlyID = location, LastCountDate = DateTime.UtcNow };
        await f.Wiring.BaselineWriter.SaveBaseline(other, f.Tenant);

        var saved = await f.Wiring.Baselines.GetBaseline(f.Tenant, location, first.InventoryItemFriendlyID);
        Assert.Equal((first._id, 2, created), (saved._id, saved.TotalCountsAnalyzed, saved.DateCreated));
        Assert.Equal(2, (await f.Wiring.Baselines.GetBaselinesByLocation(f.Tenant, location)).Count());
        // A LastCountDate forty days back is before the thirty-day cutoff, so the first baseline
        // is stale and the one counted now is not.
        Assert.Contains(first._id, (await f.Wiring.Baselines.GetStaleBaselines(f.Tenant, DateTime.UtcNow.AddDays(-30))).Select(b => b._id));
        Assert.DoesNotContain(other._id, (await f.Wiring.Baselines.GetStaleBaselines(f.Tenant, DateTime.UtcNow.AddDays(-30))).Select(b => b._id));
        Assert.Contains(other._id, (await f.Wiring.Baselines.GetAllBaselinesForTenant(f.Tenant)).Select(b => b._id));

        await f.Wiring.BaselineWriter.DeleteBaseline(f.Tenant, other._id);
        Assert.Single(await f.Wiring.Baselines.GetBaselinesByLocation(f.Tenant, location));
        // Deletion by location matches the record's location name against the baselines' location
        // friendly ID.
        await f.Wiring.BaselineWriter.DeleteBaselinesByLocation(f.Tenant, new LocationRecord { LocationName = location });
        Assert.Empty(await f.Wiring.Baselines.GetBaselinesByLocation(f.Tenant, location));
    }

    [Fact]
    public async Task Consumption_profiles_are_saved_by_item_and_flagged_for_par_review_by_their_rules()
    {
        // These handlers are built here from the wiring's repositories and the fixture's logger.
        var writer = new ConsumptionProfileWriteHandler(f.Wiring.Repositories<ConsumptionProfile>(), f.Logger);
        var queries = new ConsumptionProfileQueryHandler(f.Wiring.Repositories<ConsumptionProfile>());
        var location = TenantFixture.Unique("Bar");
        // Local factory for profiles at this test's location. The defaults (5 counts, Steady, one
        // reorder, no par changes, equal current and optimal par) describe a profile that is not
        // flagged.
        ConsumptionProfile Profile(string item, int counts = 5, string pattern = "Steady", int reorders = 1, int parChanges = 0,
            decimal currentPar = 10, decimal optimalPar = 10, decimal daily = 0, decimal savings = 0) => new()
        {
            InventoryItemFriendlyID = $"{location}:{item}", LocationFriendlyID = location, CountsAnalyzed = counts, PatternType = pattern,
            ReorderEventsLast90Days = reorders, ManualParChangesLast90Days = parChanges, CurrentParQuantity = currentPar,
            ComputedOptimalPar = optimalPar, AverageDailyConsumption = daily, EstimatedAnnualSavings = savings
        };
        // Each profile changes one rule from the defaults. FewCounts and Insufficient both have 9
        // reorders yet are not expected in the review list, so fewer than 5 counts or an
        // Insufficient pattern keeps a profile out. ParOff, 13 against 10, is flagged, while
        // ParClose, 12.5 against 10, is not.
        foreach (var profile in new[]
        {
            Profile("FewCounts", counts: 4, reorders: 9), Profile("Insufficient", pattern: "Insufficient", reorders: 9),
            Profile("ManyReorders", reorders: 6, savings: 10), Profile("Tweaked", parChanges: 2, savings: 30),
            Profile("ParOff", currentPar: 13, optimalPar: 10, savings: 20), Profile("ParClose", currentPar: 12.5m, optimalPar: 10),
            Profile("NeverTriggered", reorders: 0, daily: 1)
        })
        {
            await writer.SaveProfile(profile, f.Tenant);
        }
        var first = await queries.GetProfile(f.Tenant, $"{location}:Tweaked");
        // Saving the same item again replaces the profile, keeping its ID and creation date while
        // savings rise to 40.
        await writer.SaveProfile(Profile("Tweaked", parChanges: 2, savings: 40), f.Tenant);

        var saved = await queries.GetProfile(f.Tenant, $"{location}:Tweaked");
        Assert.Equal((first._id, first.DateCreated, 40m), (saved._id, saved.DateCreated, saved.EstimatedAnnualSavings));
        Assert.Equal(7, (await queries.GetProfilesByLocation(f.Tenant, location)).Count());
        Assert.True((await queries.GetAllProfilesForTenant(f.Tenant)).Count() >= 7);
        // The expected order follows estimated savings from highest to lowest: 40, 20, 10 and 0.
        Assert.Equal(["Tweaked", "ParOff", "ManyReorders", "NeverTriggered"],
            (await queries.GetProfilesNeedingParReview(f.Tenant, location)).Select(p => p.InventoryItemFriendlyID.Split(':')[1]));
    }

    [Fact]
    public async Task Each_tenant_gets_a_repository_on_its_own_database()
    {
        // A second tenant name, made the same way the fixture makes its own.
        var other = "test" + Guid.NewGuid().ToString("N")[..12];
        await f.Wiring.Catalog.CreateTenantDatabase(other);
        try
        {
            var id = await f.AddItem(TenantFixture.Unique("Bar"), "Limes");
            var repositories = f.Wiring.Repositories<InventoryItemType>();

            Assert.NotNull(await (await repositories.GetRepositoryForTenant(f.Tenant)).GetByID(id));
            // The item exists only in the fixture's tenant, so the other tenant's repository does
            // not find it.
            Assert.Null(await (await repositories.GetRepositoryForTenant(other)).GetByID(id));
        }
        finally
        {
            // The extra database is dropped even when an assertion fails.
            await f.Wiring.Catalog.DropTenantDatabase(other);
        }
    }
}
