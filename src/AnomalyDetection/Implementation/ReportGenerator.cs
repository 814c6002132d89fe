using System.Text;
using System.Text.Json;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model.Enums;
using Inventory.Core.AnomalyDetection.ReadModel;

namespace Inventory.Core.AnomalyDetection.Implementation;

/// <summary>
/// Writes detected anomalies as a JSON or a Markdown report: the tenant, the report date, the
/// count in all and per severity, and each anomaly in the order it occurred.
/// </summary>
public class ReportGenerator : IReportGenerator
{
    public Task<string> GenerateJSONReport(List<DetectedAnomaly> anomalies, string tenantCode, DateTime reportDate, CancellationToken cancellationToken)
    {
        var report = new
        {
            TenantCode = tenantCode,
            ReportDate = reportDate,
            TotalAnomalies = anomalies.Count,
            AnomaliesBySeverity = CountBySeverity(anomalies),
            Anomalies = anomalies.OrderBy(a => a.OccurredAt).ToList()
        };

        return Task.FromResult(JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true }));
    }

    public Task<string> GenerateMarkdownReport(List<DetectedAnomaly> anomalies, string tenantCode, DateTime reportDate, CancellationToken cancellationToken)
    {
        var markdown = new StringBuilder();
        markdown.AppendLine($"# Anomaly report for {tenantCode}");
        markdown.AppendLine();
        markdown.AppendLine($"Report date: {reportDate:yyyy-MM-dd}");
        markdown.AppendLine();
        markdown.AppendLine($"## Summary: {anomalies.Count} anomalies");
        markdown.AppendLine();
        markdown.AppendLine("| Severity | Count |");
        markdown.AppendLine("|---|---|");
        foreach (var (severity, count) in CountBySeverity(anomalies))
        {
            markdown.AppendLine($"| {severity} | {count} |");
        }
        markdown.AppendLine();
        markdown.AppendLine("## Anomalies");
        markdown.AppendLine();

        if (anomalies.Count == 0)
        {
            markdown.AppendLine("No anomalies were detected.");
        }
        else
        {
            markdown.AppendLine("| Occurred (UTC) | Severity | Type | Location | Item | Description |");
            markdown.AppendLine("|---|---|---|---|---|---|");
            foreach (var anomaly in anomalies.OrderBy(a => a.OccurredAt))
            {
                markdown.AppendLine($"| {anomaly.OccurredAt:yyyy-MM-dd HH:mm} | {Cell(anomaly.Severity)} | {Cell(anomaly.AnomalyType)} | {Cell(anomaly.LocationFriendlyID)} | {Cell(anomaly.InventoryItemFriendlyID)} | {Cell(anomaly.Description)} |");
            }
        }

        return Task.FromResult(markdown.ToString());
    }

    /// <summary>
    /// Every severity, the highest first, with the number of anomalies that carry it.
    /// </summary>
    private static Dictionary<string, int> CountBySeverity(List<DetectedAnomaly> anomalies) =>
        Enum.GetValues<AnomalySeverity>()
            .OrderByDescending(s => s)
            .ToDictionary(s => s.ToString(), s => anomalies.Count(a => a.Severity == s.ToString()));

    /// <summary>
    /// A table cell keeps to one line, and a pipe in the text does not end the cell.
    /// </summary>
    private static string Cell(string text) => (text ?? "").Replace("|", "\\|").Replace("\r", " ").Replace("\n", " ");
}
