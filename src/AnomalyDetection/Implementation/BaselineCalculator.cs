/*
 * Builds a statistical baseline for one inventory item at one location from its event history, and
 * can later bump that baseline's range and count fields. CalculateBaseline fills identity,
 * date-range and count fields from every event. It then keeps only the final-submit count events
 * (types ending in "ItemCounted") and hands them to four private helpers for quantity,
 * time-pattern, consumption and per-user statistics. The consumption helper also receives the full
 * history so it can count reorder-point events. All work is synchronous, and each result is
 * wrapped in an already-completed task.
 */
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;

namespace Inventory.Core.AnomalyDetection.Implementation
{
    /// <summary>
    /// Calculates statistical baselines from historical inventory events.
    /// </summary>
    public class BaselineCalculator : IBaselineCalculator
    {
        /// <summary>
        /// Calculates a statistical baseline from historical events.
        /// </summary>
        public async Task<InventoryItemBaseline> CalculateBaseline(
            string tenantCode,
            Guid inventoryItemID,
            string locationFriendlyID,
            List<InventoryEventWrapper> historicalEvents,
            CancellationToken cancellationToken)
        {
            // A null or empty history yields a null baseline rather than an empty one, so callers
            // must handle null.
            if (historicalEvents == null || !historicalEvents.Any())
            {
                return null;
            }

            // The item's friendly ID comes from the latest event that carries its name and unit
            var itemData = historicalEvents.Select(e => e.RawEventData).OfType<IDictionary<string, object>>().LastOrDefault(d => d.ContainsKey("Name"));

            // Create basic baseline structure
            var baseline = new InventoryItemBaseline
            {
                TenantCode = tenantCode,
                InventoryItemID = inventoryItemID,
                InventoryItemFriendlyID = itemData == null ? null : Domain.InventoryItem.Model.InventoryItem.GetFriendlyID(locationFriendlyID, itemData["Name"]?.ToString(), itemData.TryGetValue("Unit", out var unit) ? unit?.ToString() : null),
                LocationFriendlyID = locationFriendlyID,
                FirstEventDate = historicalEvents.Min(e => e.Created),
                LastEventDate = historicalEvents.Max(e => e.Created),
                TotalEventCount = historicalEvents.Count
            };

            // Extract final count submission events
            var finalCountEvents = historicalEvents
                .Where(e => e.EventType.EndsWith("ItemCounted") && e.IsFinalSubmitCount)
                .ToList();

            // With no final count events, the four statistics properties are never assigned here,
            // though identity and date-range fields are still set.
            if (finalCountEvents.Any())
            {
                // Calculate quantity statistics
                baseline.QuantityStats = CalculateQuantityStatistics(finalCountEvents);

                // Calculate time-based patterns
                baseline.TimePatternStats = CalculateTimePatternStatistics(finalCountEvents);

                // Calculate consumption rate statistics (requires multiple events over time)
                baseline.ConsumptionStats = CalculateConsumptionStatistics(finalCountEvents, historicalEvents);

                // Calculate user behavior statistics
                baseline.UserBehaviorStats = CalculateUserBehaviorStatistics(finalCountEvents);
            }

            // The baseline is already fully computed, so awaiting Task.FromResult completes
            // immediately.
            return await Task.FromResult(baseline);
        }

        /// <summary>
        /// Updates an existing baseline with new events.
        /// </summary>
        public async Task<InventoryItemBaseline> UpdateBaseline(
            InventoryItemBaseline existingBaseline,
            List<InventoryEventWrapper> newEvents,
            CancellationToken cancellationToken)
        {
            if (newEvents == null || !newEvents.Any())
            {
                // The same instance comes back untouched, including LastUpdated, when there is
                // nothing new.
                return existingBaseline;
            }

            // Update date ranges
            existingBaseline.LastEventDate = newEvents.Max(e => e.Created);
            // The existing object is mutated in place. Only the last date, event total and update
            // stamp change; quantity, time, consumption and user statistics keep the values from
            // the last full calculation.
            existingBaseline.TotalEventCount += newEvents.Count;
            existingBaseline.LastUpdated = DateTime.UtcNow;

            return await Task.FromResult(existingBaseline);
        }

        /// <summary>
        /// Calculates quantity statistics from count events.
        /// </summary>
        private QuantityStatistics CalculateQuantityStatistics(List<InventoryEventWrapper> events)
        {
            // Count events without a quantity are dropped, so SampleSize can be smaller than the
            // number of final count events.
            var quantities = events
                .Where(e => e.Quantity.HasValue)
                .Select(e => e.Quantity.Value)
                .ToList();

            if (!quantities.Any())
            {
                return null;
            }

            var sortedQuantities = quantities.OrderBy(q => q).ToList();
            var mean = quantities.Average();
            // This is the population standard deviation, dividing by N rather than N-1, computed
            // in double and cast back. For quantities 2 and 4: the mean is 3, the squared
            // deviations sum to 2, 2/2 = 1, and the square root is 1.
            var stdDev = (decimal)Math.Sqrt(
                quantities.Sum(q => Math.Pow((double)(q - mean), 2)) / quantities.Count);

            // Minimum and Maximum come from the sorted copy, and the percentiles use nearest-rank
            // selection on that same sorted list.
            return new QuantityStatistics
            {
                Mean = mean,
                StandardDeviation = stdDev,
                Minimum = sortedQuantities.First(),
                Maximum = sortedQuantities.Last(),
                Median = CalculatePercentile(sortedQuantities, 0.50m),
                P25 = CalculatePercentile(sortedQuantities, 0.25m),
                P75 = CalculatePercentile(sortedQuantities, 0.75m),
                P95 = CalculatePercentile(sortedQuantities, 0.95m),
                SampleSize = quantities.Count
            };
        }

        /// <summary>
        /// Calculates time pattern statistics.
        /// </summary>
        private TimePatternStatistics CalculateTimePatternStatistics(List<InventoryEventWrapper> events)
        {
            var stats = new TimePatternStatistics();

            // Calculate hour distribution
            foreach (var evt in events)
            {
                // The hour is taken from Created exactly as stored, with no time-zone conversion,
                // and the day-of-week pass below works the same way.
                var hour = evt.Created.Hour;
                if (!stats.HourOfDayDistribution.ContainsKey(hour))
                {
                    stats.HourOfDayDistribution[hour] = 0;
                }
                stats.HourOfDayDistribution[hour]++;
            }

            // Calculate day of week distribution
            foreach (var evt in events)
            {
                var dayOfWeek = (int)evt.Created.DayOfWeek;
                if (!stats.DayOfWeekDistribution.ContainsKey(dayOfWeek))
                {
                    stats.DayOfWeekDistribution[dayOfWeek] = 0;
                }
                stats.DayOfWeekDistribution[dayOfWeek]++;
            }

            // Identify typical counting hours (hours with significant event count)
            var totalEvents = events.Count;
            // An hour is typical if it holds at least 10% of the events. With 25 events the
            // threshold is 2.5, so an hour needs 3 events. With fewer than 10 events the threshold
            // is below 1, so every observed hour qualifies.
            var threshold = totalEvents * 0.10; // 10% threshold

            stats.TypicalCountingHours = stats.HourOfDayDistribution
                .Where(kvp => kvp.Value >= threshold)
                .Select(kvp => kvp.Key)
                .OrderBy(h => h)
                .ToList();

            // Calculate interval statistics between counts
            var sortedEvents = events.OrderBy(e => e.Created).ToList();
            // With fewer than two events there is no gap to measure, so both interval fields are
            // left unassigned.
            if (sortedEvents.Count >= 2)
            {
                var intervals = new List<double>();
                for (int i = 1; i < sortedEvents.Count; i++)
                {
                    var interval = (sortedEvents[i].Created - sortedEvents[i - 1].Created).TotalHours;
                    intervals.Add(interval);
                }

                stats.AverageHoursBetweenCounts = intervals.Average();
                // This is the population variance of the gaps in hours. Events at 0h, 10h and 30h
                // give gaps of 10 and 20, a mean of 15, a variance of 25 and a standard deviation
                // of 5.
                var variance = intervals.Sum(h => Math.Pow(h - stats.AverageHoursBetweenCounts, 2)) / intervals.Count;
                stats.StdDevHoursBetweenCounts = Math.Sqrt(variance);
            }

            return stats;
        }

        /// <summary>
        /// Calculates consumption rate statistics.
        /// </summary>
        private ConsumptionRateStatistics CalculateConsumptionStatistics(List<InventoryEventWrapper> events, List<InventoryEventWrapper> allEvents)
        {
            var stats = new ConsumptionRateStatistics();
            // Only quantity-bearing counts are kept, sorted by time, so each pair below compares
            // two consecutive measured counts.
            var sortedEvents = events.Where(e => e.Quantity.HasValue).OrderBy(e => e.Created).ToList();

            // Calculate quantity decreases between sequential counts
            if (sortedEvents.Count >= 2)
            {
                var decreases = new List<decimal>();

                for (int i = 1; i < sortedEvents.Count; i++)
                {
                    // A positive value means stock went down. A count of 100 followed three days
                    // later by 70 gives 30 / 3 = 10 units per day.
                    var decrease = sortedEvents[i - 1].Quantity.Value - sortedEvents[i].Quantity.Value;
                    var daysBetween = (sortedEvents[i].Created - sortedEvents[i - 1].Created).TotalDays;

                    // Counts with equal timestamps are skipped, which also avoids dividing by zero
                    // days. Restocks (a higher later count) are not usage and are skipped too.
                    if (daysBetween > 0 && decrease >= 0)
                    {
                        var dailyRate = decrease / (decimal)daysBetween;
                        decreases.Add(dailyRate);
                    }
                }

                // If every pair was skipped, for example because stock only rose, the consumption
                // averages stay unassigned.
                if (decreases.Any())
                {
                    stats.AverageDailyConsumption = decreases.Average();
                    // This is a population standard deviation again, computed in double, across
                    // the per-pair daily rates.
                    var variance = decreases.Sum(d => Math.Pow((double)(d - stats.AverageDailyConsumption), 2)) / decreases.Count;
                    stats.StdDevDailyConsumption = (decimal)Math.Sqrt(variance);
                }
            }

            // Calculate reorder statistics from the whole history; the final counts hold none
            var reorderEvents = allEvents.Where(e => e.EventType.EndsWith("ItemCountWasBelowReorderPoint")).ToList();
            stats.TotalReorderEvents = reorderEvents.Count;

            // At least two reorder events are needed to form one interval, and the average gap is
            // measured in days.
            if (reorderEvents.Count >= 2)
            {
                var sortedReorders = reorderEvents.OrderBy(e => e.Created).ToList();
                var intervals = new List<double>();

                for (int i = 1; i < sortedReorders.Count; i++)
                {
                    var interval = (sortedReorders[i].Created - sortedReorders[i - 1].Created).TotalDays;
                    intervals.Add(interval);
                }

                stats.AverageDaysBetweenReorders = intervals.Average();
            }

            return stats;
        }

        /// <summary>
        /// Calculates user behavior statistics.
        /// </summary>
        private UserBehaviorStatistics CalculateUserBehaviorStatistics(List<InventoryEventWrapper> events)
        {
            var stats = new UserBehaviorStatistics();

            // Events without a user are excluded, so they count toward neither UniqueUserCount nor
            // any pattern.
            var userGroups = events
                .Where(e => !string.IsNullOrEmpty(e.UserID))
                .GroupBy(e => e.UserID);

            foreach (var userGroup in userGroups)
            {
                var userEvents = userGroup.ToList();
                // DefaultIfEmpty(0) makes the average 0 instead of throwing when a user has no
                // quantities. TypicalCountingHours keeps the user's three most frequent hours, or
                // fewer if the user counted at fewer distinct hours.
                var userPattern = new UserCountingPattern
                {
                    UserID = userGroup.Key,
                    CountEvents = userEvents.Count,
                    AverageQuantityCounted = userEvents
                        .Where(e => e.Quantity.HasValue)
                        .Select(e => e.Quantity.Value)
                        .DefaultIfEmpty(0)
                        .Average(),
                    TypicalCountingHours = userEvents
                        .Select(e => e.Created.Hour)
                        .GroupBy(h => h)
                        .OrderByDescending(g => g.Count())
                        .Take(3) // Top 3 hours
                        .Select(g => g.Key)
                        .ToList()
                };

                // GroupBy yields one group per UserID, so each user gets exactly one entry.
                stats.UserPatterns[userGroup.Key] = userPattern;
            }

            stats.UniqueUserCount = stats.UserPatterns.Count;
            // With no users, FirstOrDefault returns a default pair, and the primary user becomes
            // null.
            stats.PrimaryCountingUser = stats.UserPatterns
                .OrderByDescending(kvp => kvp.Value.CountEvents)
                .FirstOrDefault().Key;

            return stats;
        }

        /// <summary>
        /// Calculates a percentile value from a sorted list.
        /// </summary>
        private decimal CalculatePercentile(List<decimal> sortedValues, decimal percentile)
        {
            if (!sortedValues.Any())
            {
                return 0;
            }

            // This is nearest-rank selection without interpolation. For 10 values, the 95th
            // percentile is ceil(9.5) - 1 = index 9, which is the maximum. For 4 values, the
            // median is ceil(2) - 1 = index 1, the lower middle value.
            var index = (int)Math.Ceiling(percentile * sortedValues.Count) - 1;
            // The clamp keeps the index in range, so a percentile of 0 maps to index 0 instead of
            // -1.
            index = Math.Max(0, Math.Min(sortedValues.Count - 1, index));

            return sortedValues[index];
        }
    }
}
