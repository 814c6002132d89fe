namespace Inventory.Core.AnomalyDetection.Model.Enums;

/// <summary>
/// Severity level of detected inventory anomaly
/// </summary>
public enum AnomalySeverity
{
    /// <summary>
    /// Routine pattern that admin should be aware of (duplicates, rapid repeated actions)
    /// </summary>
    Low = 1,

    /// <summary>
    /// Investigation warranted, possible issue needs review
    /// </summary>
    Medium = 2,

    /// <summary>
    /// Review needed soon, likely data entry error or inventory issue
    /// </summary>
    High = 3,

    /// <summary>
    /// Action required, significant deviation or potential theft/critical error
    /// </summary>
    Critical = 4
}
