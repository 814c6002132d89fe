/*
 * Builds a consumption profile for one inventory item from its event stream. Final-submit counts
 * are sorted by time and turned into per-day consumption rates between neighbouring counts. Those
 * rates are summarised as a mean, a population standard deviation and a mean-normalised regression
 * slope, which drive the pattern classification. Reorder-point and configuration-change events
 * from the last 90 days are tallied, and the gap between a reorder event and the next count above
 * the preceding level gives the lead-time estimate. Calculate must fill the statistics before
 * ClassifyPattern reads them from the profile.
 */
using B3.Common.Logging;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.Intelligence.Interfaces;
using Inventory.Core.Intelligence.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Inventory.Core.Intelligence.Implementation
{
    public class ConsumptionProfileCalculator : IConsumptionProfileCalculator
    {
        private readonly IEventStreamReader _eventStreamReader;
        private readonly IErrorLogger _errorLogger;

        public ConsumptionProfileCalculator(IEventStreamReader eventStreamReader, IErrorLogger errorLogger)
        {
            _eventStreamReader = eventStreamReader;
            _errorLogger = errorLogger;
        }

        public async Task<ConsumptionProfile> Calculate(
            string tenantCode,
            Guid inventoryItemAggregateID,
            string locationFriendlyID,
            string inventoryItemFriendlyID,
            CancellationToken cancellationToken = default)
        {
            var events = await _eventStreamReader.ReadInventoryItemEvents(
                tenantCode, inventoryItemAggregateID, cancellationToken);

            // No events at all yields null, while a stream with fewer than two usable counts
            // yields an "Insufficient" profile instead.
            if (events == null || events.Count == 0)
                return null;

            var profile = new ConsumptionProfile
            {
                _id = Guid.NewGuid(),
                TenantCode = tenantCode,
                LocationFriendlyID = locationFriendlyID,
                InventoryItemFriendlyID = inventoryItemFriendlyID,
                LastCalculated = DateTime.UtcNow
            };

            // -- Extract FinalSubmitCount events with a quantity, sorted by time --
            var finalCounts = events
                .Where(e => e.EventType.EndsWith("ItemCounted") &&
                            e.IsFinalSubmitCount &&
                            e.Quantity.HasValue)
                .OrderBy(e => e.Created)
                .ToList();

            // At least two counts are needed to form one interval; the profile returned here still
            // records how many counts were seen.
            if (finalCounts.Count < 2)
            {
                profile.PatternType = "Insufficient";
                profile.PatternConfidence = 0m;
                profile.CountsAnalyzed = finalCounts.Count;
                return profile;
            }

            // -- Compute days analyzed --
            var firstDate = finalCounts.First().Created;
            var lastDate = finalCounts.Last().Created;
            // Whole days are truncated and floored at 1: counts 36 hours apart give 1, and counts
            // 10.9 days apart give 10.
            profile.DaysAnalyzed = Math.Max(1, (int)(lastDate - firstDate).TotalDays);
            profile.CountsAnalyzed = finalCounts.Count;

            // -- Compute daily consumption deltas --
            var dailyConsumptions = ComputeDailyConsumptions(finalCounts);

            // When every interval showed an increase or zero elapsed time, the statistics stay
            // unset and ClassifyPattern marks the profile "Insufficient".
            if (dailyConsumptions.Count > 0)
            {
                // This is a mean of per-interval rates, so each interval weighs the same
                // regardless of its length.
                profile.AverageDailyConsumption = dailyConsumptions.Average();
                profile.ConsumptionStdDev = ComputeStdDev(dailyConsumptions);
                profile.ConsumptionTrend = ComputeTrend(dailyConsumptions);
            }

            // -- Classify pattern --
            ClassifyPattern(profile, dailyConsumptions);

            // -- Compute events in last 90 days --
            var ninetyDaysAgo = DateTime.UtcNow.AddDays(-90);
            // The 90-day window is relative to the current UTC clock, so the same events give
            // different tallies on different days.
            profile.ReorderEventsLast90Days = events.Count(e =>
                e.EventType.EndsWith("ItemCountWasBelowReorderPoint") &&
                e.Created >= ninetyDaysAgo);

            profile.ManualParChangesLast90Days = events.Count(e =>
                e.EventType.EndsWith("ItemQuantityConfigurationChanged") &&
                e.Created >= ninetyDaysAgo);

            // -- Estimate lead time from ItemCountWasBelowReorderPoint -> ItemCounted cycles --
            profile.EstimatedLeadTimeDays = EstimateLeadTime(events);

            return profile;
        }

        private List<decimal> ComputeDailyConsumptions(List<InventoryEventWrapper> finalCounts)
        {
            var consumptions = new List<decimal>();

            for (int i = 1; i < finalCounts.Count; i++)
            {
                var previous = finalCounts[i - 1].Quantity.Value;
                var current = finalCounts[i].Quantity.Value;
                // Spans are in fractional days: a 12-hour gap is 0.5, so 3 units used in that gap
                // is 6 per day.
                var timespan = (decimal)(finalCounts[i].Created - finalCounts[i - 1].Created).TotalDays;

                // Counts with identical timestamps are skipped to avoid dividing by zero.
                if (timespan <= 0)
                    continue;

                // Consumption = decrease in inventory over time
                var daily = (previous - current) / timespan;
                // Example: 40 units and then 25 units three days later gives 5 per day; a rise
                // from a delivery gives a negative rate and is dropped.
                if (daily > 0) // Only count actual consumption, not overstock events
                    consumptions.Add(daily);
            }

            return consumptions;
        }

        private void ClassifyPattern(ConsumptionProfile profile, List<decimal> dailyConsumptions)
        {
            if (dailyConsumptions.Count < 3)
            {
                profile.PatternType = "Insufficient";
                profile.PatternConfidence = 0m;
                return;
            }

            // Coefficient of variation: a mean of 5 with a deviation of 1 gives 0.2, and with a
            // trend of 0.05 that is "Steady" at confidence 0.8.
            var coefficientOfVariation = profile.AverageDailyConsumption > 0
                ? profile.ConsumptionStdDev / profile.AverageDailyConsumption
                : 0m;

            var absTrend = Math.Abs(profile.ConsumptionTrend);

            // Steady: low variance, low trend
            if (coefficientOfVariation < 0.3m && absTrend < 0.1m)
            {
                profile.PatternType = "Steady";
                profile.PatternConfidence = Math.Min(1.0m, 1.0m - coefficientOfVariation);
            }
            // Trending: consistent direction
            else if (absTrend >= 0.1m && coefficientOfVariation < 0.5m)
            {
                profile.PatternType = "Trending";
                profile.PatternConfidence = Math.Min(1.0m, absTrend);
            }
            // Erratic: high variance
            else if (coefficientOfVariation >= 0.5m)
            {
                profile.PatternType = "Erratic";
                profile.PatternConfidence = Math.Min(1.0m, coefficientOfVariation);
            }
            else
            {
                // Reached only when the variation is from 0.3 up to 0.5 and the trend magnitude is
                // under 0.1.
                profile.PatternType = "Steady";
                profile.PatternConfidence = 0.5m;
            }
        }

        /// <summary>
        /// Estimates lead time by finding ItemCountWasBelowReorderPoint events,
        /// then looking for the subsequent ItemCounted event where count increased
        /// (indicating restock was received).
        /// </summary>
        private decimal EstimateLeadTime(List<InventoryEventWrapper> events)
        {
            var reorderEvents = events
                .Where(e => e.EventType.EndsWith("ItemCountWasBelowReorderPoint"))
                .OrderBy(e => e.Created)
                .ToList();

            var countEvents = events
                .Where(e => e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount && e.Quantity.HasValue)
                .OrderBy(e => e.Created)
                .ToList();

            var leadTimes = new List<double>();

            // For each reorder event, the latest count strictly before it sets the baseline, and
            // the first later count above that baseline marks the restock.
            foreach (var reorder in reorderEvents)
            {
                // Find the count that was active at time of reorder
                var priorCount = countEvents
                    .LastOrDefault(c => c.Created < reorder.Created);

                // Find the count after reorder where quantity increased (restock received)
                var restockCount = countEvents
                    .Where(c => c.Created > reorder.Created)
                    .ToList();

                if (priorCount == null)
                    continue;

                foreach (var afterCount in restockCount)
                {
                    if (afterCount.Quantity > priorCount.Quantity)
                    {
                        var days = (afterCount.Created - reorder.Created).TotalDays;
                        if (days > 0 && days < 30) // Sanity cap at 30 days
                            leadTimes.Add(days);
                        // Stops at the first higher count even when its gap fails the 0 to 30 day
                        // check, so later counts never stand in for it. Example: a reorder on day
                        // 10, a baseline of 4 on day 9, and counts of 3 on day 11 and 20 on day 13
                        // give a lead time of 3 days.
                        break;
                    }
                }
            }

            return leadTimes.Count > 0
                ? (decimal)leadTimes.Average()
                : 2.0m; // Default: 2-day lead time assumption
        }

        private static decimal ComputeStdDev(List<decimal> values)
        {
            if (values.Count <= 1) return 0m;
            var mean = values.Average();
            // Population deviation (divide by n), computed in double: {4, 6} has mean 5 and
            // squared gaps 1 + 1, so sqrt(2 / 2) = 1.
            return (decimal)Math.Sqrt(values.Sum(v => (double)(v - mean) * (double)(v - mean)) / values.Count);
        }

        /// <summary>
        /// Simple linear regression slope over index positions (0..n-1).
        /// Returns normalized consumption trend: positive = increasing consumption, negative = decreasing.
        /// </summary>
        private static decimal ComputeTrend(List<decimal> values)
        {
            // Fewer than three rates report no trend, which matches the three-value minimum in
            // ClassifyPattern.
            if (values.Count < 3) return 0m;

            var n = values.Count;
            double sumX = 0, sumY = 0, sumXY = 0, sumX2 = 0;

            for (int i = 0; i < n; i++)
            {
                sumX += i;
                sumY += (double)values[i];
                sumXY += i * (double)values[i];
                sumX2 += i * i;
            }

            var denominator = n * sumX2 - sumX * sumX;
            if (denominator == 0) return 0m;

            var slope = (n * sumXY - sumX * sumY) / denominator;
            var mean = sumY / n;

            // Normalize by mean so trend is comparable across items
            if (mean == 0) return 0m;
            // Example: {2, 4, 6} has slope 2 and mean 4, giving 0.5, which ClassifyPattern treats
            // as a trend at or above its 0.1 threshold.
            return (decimal)(slope / mean);
        }
    }
}
