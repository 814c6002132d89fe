/*
 * Checks the anomaly-detection rules on hand-built events: each detector's thresholds, the
 * baseline calculator's statistics, and how the orchestrator handles duplicates, missing baselines
 * and failures. Final makes a final ItemCounted. Context puts the events into both the recent and
 * the historical lists, beside a baseline. Detect runs one detector on that context.
 */
using Inventory.Core.AnomalyDetection.Detectors;
using Inventory.Core.AnomalyDetection.Implementation;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;

namespace Inventory.Core.Tests;

/// <summary>The detectors, the baseline calculator and the orchestrator, over event lists made here.</summary>
public class AnomalyRuleTests
{
    /// <summary>
    /// All times are offsets from this UTC noon, so gaps between events stay exact.
    /// </summary>
    private static readonly DateTime Noon = new(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc);

    private static InventoryEventWrapper Final(DateTime at, decimal? quantity, string user = "ann") =>
        new() { EventID = Guid.NewGuid(), EventType = "ItemCounted", IsFinalSubmitCount = true, Quantity = quantity, Created = at, UserID = user };

    private static DetectionContext Context(InventoryItemBaseline baseline, params InventoryEventWrapper[] events) =>
        new() { TenantCode = "t", InventoryItemFriendlyID = "Bar:Limes", LocationFriendlyID = "Bar", Baseline = baseline, RecentEvents = events.ToList(), AllHistoricalEvents = events.ToList() };

    private static Task<AnomalyDetectionResult> Detect(IAnomalyDetector detector, InventoryItemBaseline baseline, params InventoryEventWrapper[] events) =>
        detector.DetectAnomalies(Context(baseline, events), default);

    [Fact]
    public async Task DuplicateCountDetector_flags_runs_of_three_identical_final_counts_each_within_a_minute()
    {
        // Fives at 0, 50, 100 and 120 seconds form one run, so a single High anomaly is expected,
        // dated at the run's last count.
        var run = await Detect(new DuplicateCountDetector(), null, Final(Noon, 5), Final(Noon.AddSeconds(50), 5), Final(Noon.AddSeconds(100), 5), Final(Noon.AddSeconds(120), 5), Final(Noon.AddSeconds(130), 6));
        var anomaly = Assert.Single(run.Anomalies);
        Assert.Equal(("High", 0.9m, Noon.AddSeconds(120)), (anomaly.Severity, anomaly.ConfidenceScore, anomaly.OccurredAt));

        // A 61-second gap leaves only two fives in a run, and so does a non-final count in the
        // middle.
        Assert.False((await Detect(new DuplicateCountDetector(), null, Final(Noon, 5), Final(Noon.AddSeconds(61), 5), Final(Noon.AddSeconds(70), 5))).AnomalyDetected);
        var notFinal = Final(Noon.AddSeconds(10), 5);
        notFinal.IsFinalSubmitCount = false;
        Assert.False((await Detect(new DuplicateCountDetector(), null, Final(Noon, 5), notFinal, Final(Noon.AddSeconds(20), 5))).AnomalyDetected);
    }

    [Fact]
    public async Task InventoryDropDetector_flags_a_drop_of_half_or_one_well_beyond_the_expected_use()
    {
        // At 24 a day, one hour between counts is worth 1 unit of expected use.
        var baseline = new InventoryItemBaseline { ConsumptionStats = new ConsumptionRateStatistics { AverageDailyConsumption = 24 } };

        var half = Assert.Single((await Detect(new InventoryDropDetector(), baseline, Final(Noon, 4), Final(Noon.AddHours(1), 2))).Anomalies);
        // A fall from 100 to 80 is only a fifth of the stock but twenty hours of use, so it is
        // Critical; a fall from 4 to 2 halves the stock and is Medium.
        Assert.Equal("Critical", Assert.Single((await Detect(new InventoryDropDetector(), baseline, Final(Noon, 100), Final(Noon.AddHours(1), 80))).Anomalies).Severity);
        Assert.Equal("Medium", half.Severity);
        // A 1-unit drop, no drop at all, or a baseline without consumption statistics yields
        // nothing.
        Assert.False((await Detect(new InventoryDropDetector(), baseline, Final(Noon, 100), Final(Noon.AddHours(1), 99))).AnomalyDetected);
        Assert.False((await Detect(new InventoryDropDetector(), baseline, Final(Noon, 0), Final(Noon.AddHours(1), 0))).AnomalyDetected);
        Assert.False((await Detect(new InventoryDropDetector(), new InventoryItemBaseline(), Final(Noon, 10), Final(Noon.AddHours(1), 1))).AnomalyDetected);
    }

    [Fact]
    public async Task StatisticalOutlierDetector_flags_counts_two_or_three_deviations_from_the_mean()
    {
        // 70 lies three deviations below the mean and 120 two above, while 119 is under two, so
        // only the first two counts are flagged.
        var baseline = new InventoryItemBaseline { QuantityStats = new QuantityStatistics { Mean = 100, StandardDeviation = 10, SampleSize = 5 } };

        var result = await Detect(new StatisticalOutlierDetector(), baseline, Final(Noon, 70), Final(Noon, 120), Final(Noon, 119));
        Assert.Equal(["High", "Medium"], result.Anomalies.Select(a => a.Severity));
        Assert.Contains("below expected mean", result.Anomalies[0].Description);
        // Fewer than five samples, or a zero deviation, leaves every count unflagged.
        baseline.QuantityStats.SampleSize = 4;
        Assert.False((await Detect(new StatisticalOutlierDetector(), baseline, Final(Noon, 70))).AnomalyDetected);
        baseline.QuantityStats = new QuantityStatistics { Mean = 5, StandardDeviation = 0, SampleSize = 9 };
        Assert.False((await Detect(new StatisticalOutlierDetector(), baseline, Final(Noon, 70))).AnomalyDetected);
    }

    [Fact]
    public async Task UnusualTimePatternDetector_flags_counts_outside_the_typical_hours_late_night_higher()
    {
        var baseline = new InventoryItemBaseline { TimePatternStats = new TimePatternStatistics { TypicalCountingHours = [12, 23] } };
        var day = Noon.Date;

        var result = await Detect(new UnusualTimePatternDetector(), baseline, Final(day.AddHours(12), 1), Final(day.AddHours(23), 1), Final(day.AddHours(15), 1), Final(day.AddHours(5), 1));
        // Hours 12 and 23 are typical; 15 is expected as Medium and the night hour 5 as High.
        Assert.Equal([("Medium", 15), ("High", 5)], result.Anomalies.Select(a => (a.Severity, a.OccurredAt.Hour)));
        // With no typical hours, nothing is flagged.
        Assert.False((await Detect(new UnusualTimePatternDetector(), new InventoryItemBaseline { TimePatternStats = new TimePatternStatistics() }, Final(day.AddHours(3), 1))).AnomalyDetected);
    }

    [Fact]
    public async Task CalculateBaseline_summarises_final_counts_and_UpdateBaseline_moves_only_dates_and_totals()
    {
        // Seven events: an ItemAdded for Gin in bottles, final counts of 6, 4, 2 and 8 on
        // successive noons (three of them by bob), and two reorder events 49 hours apart.
        var events = new List<InventoryEventWrapper> { new() { EventType = "ItemAdded", Created = Noon, RawEventData = new Dictionary<string, object> { ["Name"] = "Gin", ["Unit"] = "bottle" } },
            Final(Noon, 6), Final(Noon.AddDays(1), 4, "bob"), Final(Noon.AddDays(2), 2, "bob"), Final(Noon.AddDays(3), 8, "bob"),
            new() { EventType = "ItemCountWasBelowReorderPoint", Created = Noon.AddDays(1) }, new() { EventType = "ItemCountWasBelowReorderPoint", Created = Noon.AddDays(3).AddHours(1) } };
        var calculator = new BaselineCalculator();

        var baseline = await calculator.CalculateBaseline("t", Guid.NewGuid(), "Bar", events, default);
        var q = baseline.QuantityStats;
        // The counts sort to 2, 4, 6, 8, and the expected median and P25 take the lower value of
        // each middle pair.
        Assert.Equal((5m, 2m, 8m, 4m, 2m, 6m, 8m, 4), (q.Mean, q.Minimum, q.Maximum, q.Median, q.P25, q.P75, q.P95, q.SampleSize));
        // 2.236 is the square root of 20 divided by all four counts, not by three.
        Assert.Equal(2.236, Math.Round((double)q.StandardDeviation, 3));
        Assert.Equal("Bar:Gin,bottle", baseline.InventoryItemFriendlyID);
        // Only the two falls of 2 count as use; the rise to 8 is skipped, so there is no spread.
        Assert.Equal((2m, 0m), (baseline.ConsumptionStats.AverageDailyConsumption, baseline.ConsumptionStats.StdDevDailyConsumption));
        // 49 hours between reorders is about 2.04 days.
        Assert.Equal((2, 2.04), (baseline.ConsumptionStats.TotalReorderEvents, Math.Round(baseline.ConsumptionStats.AverageDaysBetweenReorders, 2)));
        Assert.Equal([12], baseline.TimePatternStats.TypicalCountingHours);
        Assert.Equal(24.0, baseline.TimePatternStats.AverageHoursBetweenCounts);
        Assert.Equal(("bob", 2), (baseline.UserBehaviorStats.PrimaryCountingUser, baseline.UserBehaviorStats.UniqueUserCount));
        // The total counts every event, not just counts; an empty list yields null.
        Assert.Equal(7, baseline.TotalEventCount);
        Assert.Null(await calculator.CalculateBaseline("t", Guid.NewGuid(), "Bar", [], default));

        // Only the dates and the total move: the day-9 count of 50 leaves the mean at 5.
        var updated = await calculator.UpdateBaseline(baseline, [Final(Noon.AddDays(9), 50)], default);
        Assert.Equal((Noon, Noon.AddDays(9), 8, 5m), (updated.FirstEventDate, updated.LastEventDate, updated.TotalEventCount, updated.QuantityStats.Mean));
    }

    /// <summary>
    /// Reports one anomaly typed with its own name, so the results show which detectors ran. Runs
    /// counts the calls, and a failing probe throws after counting.
    /// </summary>
    private class Probe(string name, bool requiresBaseline, bool fails = false) : IAnomalyDetector
    {
        public string DetectorName => name;
        public string Description => name;
        public bool RequiresBaseline => requiresBaseline;
        public int Runs { get; private set; }

        public Task<AnomalyDetectionResult> DetectAnomalies(DetectionContext context, CancellationToken cancellationToken)
        {
            Runs++;
            if (fails) throw new InvalidOperationException("broken");
            return Task.FromResult(new AnomalyDetectionResult { AnomalyDetected = true, Anomalies = [new() { AnomalyType = name }] });
        }
    }

    [Fact]
    public async Task DetectorOrchestrator_skips_duplicates_and_baseline_detectors_without_a_baseline_and_survives_a_failing_one()
    {
        var logger = new RecordingLogger();
        var orchestrator = new DetectorOrchestrator(logger);
        var (failing, needsBaseline, plain) = (new Probe("Failing", false, fails: true), new Probe("NeedsBaseline", true), new Probe("Plain", false));
        // The second Plain is expected to be turned away, leaving three detectors.
        foreach (var detector in new[] { failing, needsBaseline, plain, new Probe("Plain", false) })
        {
            orchestrator.RegisterDetector(detector);
        }
        Assert.Equal(3, orchestrator.GetDetectors().Count);

        // With no baseline, NeedsBaseline is never called, and Failing's exception is logged
        // instead of ending the run.
        Assert.Equal(["Plain"], (await orchestrator.RunAllDetectors(Context(null), default)).Select(a => a.AnomalyType));
        Assert.Equal(0, needsBaseline.Runs);
        Assert.Contains(logger.Errors, e => e.Contains("broken"));
        // Any baseline, even an empty one, lets NeedsBaseline run. Results keep registration
        // order, and a null context gives an empty list.
        Assert.Equal(["NeedsBaseline", "Plain"], (await orchestrator.RunAllDetectors(Context(new InventoryItemBaseline()), default)).Select(a => a.AnomalyType));
        Assert.Empty(await orchestrator.RunAllDetectors(null, default));
    }
}
