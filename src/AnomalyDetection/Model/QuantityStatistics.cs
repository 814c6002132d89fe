/*
 * Summarises counted quantities for a baseline: the mean, spread, extremes and percentiles, along
 * with SampleSize.
 */
namespace Inventory.Core.AnomalyDetection.Model;

public class QuantityStatistics
{
    public decimal Mean { get; set; }
    public decimal StandardDeviation { get; set; }
    public decimal Minimum { get; set; }
    public decimal Maximum { get; set; }
    public decimal Median { get; set; }
    public decimal P25 { get; set; }
    public decimal P75 { get; set; }
    public decimal P95 { get; set; }
    public int SampleSize { get; set; }
}
