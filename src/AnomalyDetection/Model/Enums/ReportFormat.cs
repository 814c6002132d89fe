namespace Inventory.Core.AnomalyDetection.Model.Enums;

/// <summary>
/// Report output format
/// </summary>
public enum ReportFormat
{
    /// <summary>
    /// JSON structured data format
    /// </summary>
    JSON = 0,

    /// <summary>
    /// Human-readable Markdown format
    /// </summary>
    Markdown = 1
}
