/*
 * Turns a consumption profile into a suggested reorder point and par quantity with a safety-stock
 * formula. The profile's statistics are copied onto the suggestion, and a savings estimate is
 * added from the units the current par holds above the suggested one.
 */
using Inventory.Core.Intelligence.Interfaces;
using Inventory.Core.Intelligence.Model;
using System;

namespace Inventory.Core.Intelligence.Implementation
{
    public class ParLevelCalculator : IParLevelCalculator
    {
        /// <summary>
        /// Z-score for a 95% service level.
        /// </summary>
        private const decimal DefaultServiceLevelZScore = 1.65m;

        public ParLevelSuggestion ComputeSuggestion(ConsumptionProfile profile, decimal unitCost)
        {
            // Unit is set to null here, and the profile statistics are copied so the suggestion
            // carries its own inputs.
            var suggestion = new ParLevelSuggestion
            {
                InventoryItemFriendlyID = profile.InventoryItemFriendlyID,
                LocationFriendlyID = profile.LocationFriendlyID,
                Unit = null,
                CurrentParQuantity = profile.CurrentParQuantity,
                CurrentReorderPoint = profile.CurrentReorderPoint,
                PatternType = profile.PatternType,
                AverageDailyConsumption = profile.AverageDailyConsumption,
                ConsumptionStdDev = profile.ConsumptionStdDev,
                ConsumptionTrend = profile.ConsumptionTrend,
                PatternConfidence = profile.PatternConfidence,
                EstimatedLeadTimeDays = profile.EstimatedLeadTimeDays,
                ReorderEventsLast90Days = profile.ReorderEventsLast90Days,
                ManualParChangesLast90Days = profile.ManualParChangesLast90Days,
                DaysAnalyzed = profile.DaysAnalyzed,
                CountsAnalyzed = profile.CountsAnalyzed,
                UnitCost = unitCost
            };

            // Returns the current par and reorder point unchanged; SafetyStockDays and the savings
            // fields are not assigned on this path.
            if (profile.AverageDailyConsumption <= 0 || profile.PatternType == "Insufficient")
            {
                // Not enough data - suggest no change
                suggestion.SuggestedParQuantity = profile.CurrentParQuantity;
                suggestion.SuggestedReorderPoint = profile.CurrentReorderPoint;
                return suggestion;
            }

            // Lead times below one day are raised to one, so the square root never shrinks the
            // safety stock.
            var leadTimeDays = Math.Max(1m, profile.EstimatedLeadTimeDays);

            // Safety Stock (units) = Z * StdDev * sqrt(LeadTime)
            var safetyStockUnits = DefaultServiceLevelZScore
                * profile.ConsumptionStdDev
                * (decimal)Math.Sqrt((double)leadTimeDays);

            // Safety Stock (days) = SafetyStockUnits / AvgDaily
            suggestion.SafetyStockDays = profile.AverageDailyConsumption > 0
                ? safetyStockUnits / profile.AverageDailyConsumption
                : 0m;

            // Reorder Point = (AvgDaily * LeadTime) + SafetyStock
            var rawReorderPoint =
                (profile.AverageDailyConsumption * leadTimeDays)
                + safetyStockUnits;

            // Par Level = ReorderPoint + one reorder cycle buffer
            var reorderCycleUnits = profile.AverageDailyConsumption * leadTimeDays;
            var rawParLevel = rawReorderPoint + reorderCycleUnits;

            // Round up to whole units
            suggestion.SuggestedReorderPoint = Math.Ceiling(rawReorderPoint);
            // Example: an average of 5, a deviation of 2 and a lead time of 4 give safety stock
            // 1.65 × 2 × 2 = 6.6, a reorder point of 20 + 6.6 = 26.6 rounded up to 27, and a par
            // of 26.6 + 20 = 46.6 rounded up to 47. An average of 0.1 with no deviation rounds
            // both to 1, so the check below raises the par to 2.
            suggestion.SuggestedParQuantity = Math.Ceiling(rawParLevel);

            // Ensure Par > ReorderPoint
            if (suggestion.SuggestedParQuantity <= suggestion.SuggestedReorderPoint)
                suggestion.SuggestedParQuantity = suggestion.SuggestedReorderPoint + 1m;

            // -- Financial impact --
            var excessUnits = profile.CurrentParQuantity - suggestion.SuggestedParQuantity;
            // Only a current par above the suggestion counts: a current par of 60 against 47 gives
            // 13 excess units, and at a unit cost of 2.5 that is 32.5 a month and 390 a year; a
            // lower current par gives zero.
            suggestion.ExcessInventoryUnits = Math.Max(0m, excessUnits);
            suggestion.EstimatedMonthlySavings = suggestion.ExcessInventoryUnits * unitCost;
            suggestion.EstimatedAnnualSavings = suggestion.EstimatedMonthlySavings * 12m;

            return suggestion;
        }
    }
}
