using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Interfaces;

/// <summary>
/// Generates formatted reports from detected anomalies
/// </summary>
public interface IReportGenerator
{
    /// <summary>
    /// Generate JSON report of detected anomalies
    /// </summary>
    /// <param name="anomalies">Anomalies to include in report</param>
    /// <param name="tenantCode">Tenant code for report header</param>
    /// <param name="reportDate">Report generation date</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>JSON string</returns>
    Task<string> GenerateJSONReport(
        List<DetectedAnomaly> anomalies,
        string tenantCode,
        DateTime reportDate,
        CancellationToken cancellationToken);

    /// <summary>
    /// Generate Markdown report of detected anomalies
    /// </summary>
    /// <param name="anomalies">Anomalies to include in report</param>
    /// <param name="tenantCode">Tenant code for report header</param>
    /// <param name="reportDate">Report generation date</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Markdown string</returns>
    Task<string> GenerateMarkdownReport(
        List<DetectedAnomaly> anomalies,
        string tenantCode,
        DateTime reportDate,
        CancellationToken cancellationToken);
}
