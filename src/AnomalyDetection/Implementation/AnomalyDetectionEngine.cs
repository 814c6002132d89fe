/*
 * Runs anomaly detection for one inventory item or for a whole tenant. AnalyzeInventoryItem does
 * the work: it loads the item type, reads its event stream, loads a stored baseline or calculates
 * and saves a new one, builds a DetectionContext, runs the detector orchestrator and saves every
 * anomaly it returns. InitializeBaselinesForTenant and ProcessTenantEvents loop over item types or
 * stored baselines and call AnalyzeInventoryItem for each, so both of them run detection and save
 * anomalies. GenerateTenantReport reads saved anomalies back by date range and formats them. Each
 * public method logs a failure and then rethrows it.
 */
using B3.Common.Logging;
using B3.CQRS.Core.EventStore;
using Inventory.Core.AnomalyDetection.Interfaces;
using Inventory.Core.AnomalyDetection.Model;
using Inventory.Core.AnomalyDetection.Model.Detection;
using Inventory.Core.AnomalyDetection.Model.Enums;
using Inventory.Core.AnomalyDetection.ReadModel;
using Inventory.Core.AnomalyDetection.ReadModel.QueryHandlers;
using Inventory.Core.AnomalyDetection.ReadModel.WriteHandlers;
using Inventory.Core.Domain.InventoryItem.ReadModel.QueryHandlers;
using System.Text.Json;

namespace Inventory.Core.AnomalyDetection.Implementation;

/// <summary>
/// Main orchestrator for the anomaly detection system.
/// Coordinates reading events, calculating baselines, running detectors, and generating reports.
/// </summary>
public class AnomalyDetectionEngine : IAnomalyDetectionEngine
{
    private readonly IEventStreamReader _eventStreamReader;
    private readonly IBaselineCalculator _baselineCalculator;
    private readonly IAnomalyDetectionBaselineQueryHandler _baselineQuery;
    /// <summary>
    /// The write handlers are injected as concrete classes, while reads go through the query
    /// handler interfaces; baselines and anomalies each have one of each.
    /// </summary>
    private readonly AnomalyDetectionBaselineWriteHandler _baselineWrite;
    private readonly IDetectedAnomalyQueryHandler _anomalyQuery;
    private readonly DetectedAnomalyWriteHandler _anomalyWrite;
    private readonly IDetectorOrchestrator _detectorOrchestrator;
    private readonly IReportGenerator _reportGenerator;
    private readonly IErrorLogger _errorLogger;
    private readonly IInventoryItemTypeQueryHandler _inventoryItemTypeQueryHandler;
    private readonly IEventStoreFactory _eventStoreFactory;

    public AnomalyDetectionEngine(
        IEventStreamReader eventStreamReader,
        IBaselineCalculator baselineCalculator,
        IAnomalyDetectionBaselineQueryHandler baselineQuery,
        AnomalyDetectionBaselineWriteHandler baselineWrite,
        IDetectedAnomalyQueryHandler anomalyQuery,
        DetectedAnomalyWriteHandler anomalyWrite,
        IDetectorOrchestrator detectorOrchestrator,
        IReportGenerator reportGenerator,
        IErrorLogger errorLogger,
        IInventoryItemTypeQueryHandler inventoryItemTypeQueryHandler,
        IEventStoreFactory eventStoreFactory)
    {
        _eventStreamReader = eventStreamReader;
        _baselineCalculator = baselineCalculator;
        _baselineQuery = baselineQuery;
        _baselineWrite = baselineWrite;
        _anomalyQuery = anomalyQuery;
        _anomalyWrite = anomalyWrite;
        _detectorOrchestrator = detectorOrchestrator;
        _reportGenerator = reportGenerator;
        _errorLogger = errorLogger;
        _inventoryItemTypeQueryHandler = inventoryItemTypeQueryHandler;
        _eventStoreFactory = eventStoreFactory;
    }

    /// <summary>
    /// Initialize baselines for all inventory items in a tenant.
    /// This should be run once when first setting up anomaly detection.
    /// </summary>
    public async Task InitializeBaselinesForTenant(string tenantCode, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        progress?.Report($"Starting baseline initialization for tenant: {tenantCode}");

        try
        {
            // Get all inventory item types
            var inventoryItemTypes = await _inventoryItemTypeQueryHandler.GetAll(tenantCode);

            // Each item type is analysed in turn with its own FriendlyID and LocationFriendlyID.
            // AnalyzeInventoryItem calculates and saves a baseline when none is stored, so this
            // loop is what first fills the baseline store. The anomalies each call returns are not
            // kept here, but that call has already saved them.
            foreach (var inventoryItemType in inventoryItemTypes)
            {
                await AnalyzeInventoryItem(tenantCode,
                                                 inventoryItemType.FriendlyID,
                                                 inventoryItemType.LocationFriendlyID,
                                                 cancellationToken);
            }
            // This is reached only if every item succeeded. The first failing item leaves the loop
            // through the catch below, and the items before it stay processed and saved.
            progress?.Report($"Baseline initialization complete for tenant: {tenantCode}");
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, $"Failed to initialize baselines for tenant {tenantCode}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));
            // A bare throw rethrows the same exception with its original stack trace, so the
            // caller sees the real failure after it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Process all events for a tenant and detect anomalies
    /// </summary>
    public async Task<List<DetectedAnomaly>> ProcessTenantEvents(string tenantCode, CancellationToken cancellationToken)
    {
        // Gathers the anomalies from every visited item into one list, which is the method's
        // result.
        var allAnomalies = new List<DetectedAnomaly>();

        try
        {
            _errorLogger.AddToSystemLog($"Processing events for tenant: {tenantCode}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));

            // Get latest baselines
            var baselines = await _baselineQuery.GetAllBaselinesForTenant(tenantCode, cancellationToken);

            // Only items that already have a stored baseline are visited, so an item without one
            // gets nothing here until a baseline is created for it.
            foreach (var baseline in baselines)
            {
                // Cancellation is checked only between items. When it is seen, the loop stops and
                // the method returns the anomalies gathered so far instead of throwing.
                if (cancellationToken.IsCancellationRequested)
                    break;

                // Analyze this inventory item
                var anomalies = await AnalyzeInventoryItem(tenantCode, baseline.InventoryItemFriendlyID, baseline.LocationFriendlyID, cancellationToken);

                allAnomalies.AddRange(anomalies);
            }

            _errorLogger.AddToSystemLog($"Found {allAnomalies.Count} anomalies for tenant {tenantCode}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));

            return allAnomalies;
        }
        catch (Exception ex)
        {
            // An item failure has already been logged inside AnalyzeInventoryItem, so it appears
            // in the error log twice, once for the item and once here for the tenant.
            _errorLogger.AddToErrorLog(ex, $"Failed to process tenant events for {tenantCode}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));
            throw;
        }
    }

    /// <summary>
    /// Analyze a single inventory item for anomalies
    /// </summary>
    public async Task<List<DetectedAnomaly>> AnalyzeInventoryItem(string tenantCode,
                                                                  string inventoryItemFriendlyID,
                                                                  string locationFriendlyID,
                                                                  CancellationToken cancellationToken)
    {
        try
        {
            // Read all events for this item

            var inventoryItemType = await _inventoryItemTypeQueryHandler.GetByFriendlyID(inventoryItemFriendlyID,
                                                                                    tenantCode,
                                                                                     cancellationToken);

            // The event stream is keyed by the aggregate ID taken from the item type, not by the
            // friendly ID the caller passed, so the type lookup has to come first.
            var allEvents = await _eventStreamReader.ReadInventoryItemEvents(tenantCode,
                                                                             inventoryItemType.InventoryItemAggregateID, 
                                                                             cancellationToken);

            // With no events there is nothing to baseline or compare against. The method returns
            // an empty list without reading or writing baselines and without saving anything.
            if (!allEvents.Any())
            {
                _errorLogger.AddToSystemLog($"No events found for inventory item {inventoryItemType.InventoryItemAggregateID}",
                    LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));
                return new List<DetectedAnomaly>();
            }
              
            // Get or create baseline
            var baselineEntity = await _baselineQuery.GetBaseline(tenantCode, 
                                                            locationFriendlyID, 
                                                            inventoryItemFriendlyID, 
                                                            cancellationToken);

            InventoryItemBaseline baselineModel;

            // A stored baseline is reused as it is and never recalculated here. Only a missing
            // baseline is calculated from the full event history and saved.
            if (baselineEntity == null)
            {
                // Create baseline if none exists
                _errorLogger.AddToSystemLog($"No baseline found for item {inventoryItemFriendlyID}. Creating new baseline...",
                    LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));

                // The calculation is given the aggregate ID, but the saved entity is keyed by the
                // friendly IDs and tenant code passed to this method.
                baselineModel = await _baselineCalculator.CalculateBaseline(
                    tenantCode,
                    inventoryItemType.InventoryItemAggregateID,
                    locationFriendlyID,
                    allEvents,
                    cancellationToken);

                // If the calculator returns null, nothing is saved and the detectors receive a
                // null Baseline in the context.
                if (baselineModel != null)
                {
                    // Save baseline entity
                    baselineEntity = ConvertToBaselineEntity(baselineModel, inventoryItemFriendlyID, locationFriendlyID, tenantCode);
                    // Once this is saved, the next run for the item finds it and takes the else
                    // branch, converting the stored copy instead of recalculating.
                    await _baselineWrite.SaveBaseline(baselineEntity, tenantCode, cancellationToken);
                }
            }
            else
            {
                // Convert entity to domain model for detectors
                baselineModel = ConvertToBaselineModel(baselineEntity);
            }

            // Prepare detection context
            var context = new DetectionContext
            {
                TenantCode = tenantCode,
                InventoryItemFriendlyID = inventoryItemFriendlyID,
                LocationFriendlyID = locationFriendlyID,
                Baseline = baselineModel,
                AllHistoricalEvents = allEvents,
                RecentEvents = allEvents.OrderByDescending(e => e.Created).Take(50).ToList()
            };

            // Run all detectors
            var detectedAnomalies = await _detectorOrchestrator.RunAllDetectors(context, cancellationToken);

            // Save detected anomalies
            foreach (var anomaly in detectedAnomalies)
            {
                // Anomalies are saved one at a time before the list is returned. A failed save
                // ends the loop, the anomalies saved before it stay stored, and the exception goes
                // to the catch below.
                await _anomalyWrite.SaveAnomaly(anomaly, tenantCode, cancellationToken);
            }

            // The orchestrator's list is returned as it came back. In the context,
            // AllHistoricalEvents holds the whole stream, while RecentEvents holds at most the 50
            // newest events by Created, newest first. For 120 events it holds the last 50 in
            // reverse order; for 10 events it holds all 10.
            return detectedAnomalies;
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, $"Failed to analyze inventory item {inventoryItemFriendlyID}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));
            throw;
        }
    }

    /// <summary>
    /// Generate a report for anomalies within a date range
    /// </summary>
    public async Task<string> GenerateTenantReport(string tenantCode, DateTime startDate, DateTime endDate, ReportFormat format, CancellationToken cancellationToken)
    {
        try
        {
            // ToList turns the repository result into the List the report generators take.
            var anomalies = (await _anomalyQuery.GetAnomaliesByDateRange(tenantCode, startDate, endDate, cancellationToken)).ToList();

            // Only JSON and Markdown are handled. Any other value throws ArgumentException, which
            // the catch below logs and rethrows like any other failure. Both generators receive
            // endDate; startDate is used only for the query.
            return format switch
            {
                ReportFormat.JSON => await _reportGenerator.GenerateJSONReport(anomalies, tenantCode, endDate, cancellationToken),
                ReportFormat.Markdown => await _reportGenerator.GenerateMarkdownReport(anomalies, tenantCode, endDate, cancellationToken),
                _ => throw new ArgumentException($"Unsupported report format: {format}")
            };
        }
        catch (Exception ex)
        {
            _errorLogger.AddToErrorLog(ex, $"Failed to generate report for tenant {tenantCode}",
                LogMetaData.Create(tenantCode, nameof(AnomalyDetectionEngine)));
            throw;
        }
    }

     
    #region Helper Methods

    private string ExtractItemName(List<InventoryEventWrapper> events)
    {
        // Extract item name from the first event if it has one
        if (events.Any())
        {
            var firstEvent = events.First();
            if (firstEvent.RawEventData is IDictionary<string, object> dict && dict.ContainsKey("Name"))
            {
                return dict["Name"]?.ToString() ?? "Unknown Item";
            }
        }
        return "Unknown Item";
    }

    /// <summary>
    /// Convert domain model to entity for database storage
    /// </summary>
    private AnomalyDetectionBaseline ConvertToBaselineEntity(
        InventoryItemBaseline model,
        string itemFriendlyID,
        string locationFriendlyID,
        string tenantCode)
    {
        // Each statistics object is stored as a JSON string. UserBehaviorStats has no column and
        // is dropped. BaselineMetadata holds only the model's TenantCode, wrapped as an object
        // such as {"TenantCode":"T1"}, while the TenantCode column comes from the parameter. The
        // event dates and total count map to the count-named columns.
        return new AnomalyDetectionBaseline
        {
            TenantCode = tenantCode,
            LocationFriendlyID = locationFriendlyID,
            InventoryItemFriendlyID = itemFriendlyID,
            QuantityStatsJSON = JsonSerializer.Serialize(model.QuantityStats),
            ConsumptionStatsJSON = JsonSerializer.Serialize(model.ConsumptionStats),
            TimePatternStatsJSON = JsonSerializer.Serialize(model.TimePatternStats),
            BaselineMetadata = JsonSerializer.Serialize(new { TenantCode = model.TenantCode }),
            FirstCountDate = model.FirstEventDate,
            LastCountDate = model.LastEventDate,
            TotalCountsAnalyzed = model.TotalEventCount,
        };
    }

    /// <summary>
    /// Convert entity to domain model for use by detectors
    /// </summary>
    private InventoryItemBaseline ConvertToBaselineModel(AnomalyDetectionBaseline entity)
    {
        // A null entity maps to a null model, which the detectors would then see as a null
        // Baseline.
        if (entity == null)
            return null;

        // Mirrors ConvertToBaselineEntity: the dates and count map back, and each JSON column is
        // deserialized, giving a null statistics object where a column is empty or unreadable.
        // UserBehaviorStats starts empty because it is never stored. TenantCode and
        // InventoryItemID keep their defaults, and ID and LastUpdated are freshly set by the model
        // constructor on every conversion.
        return new InventoryItemBaseline
        {
            InventoryItemFriendlyID= entity.InventoryItemFriendlyID,
            LocationFriendlyID = entity.LocationFriendlyID,  
            FirstEventDate = entity.FirstCountDate,
            LastEventDate = entity.LastCountDate,
            TotalEventCount = entity.TotalCountsAnalyzed,
            QuantityStats = DeserializeOrNull<QuantityStatistics>(entity.QuantityStatsJSON),
            ConsumptionStats = DeserializeOrNull<ConsumptionRateStatistics>(entity.ConsumptionStatsJSON),
            TimePatternStats = DeserializeOrNull<TimePatternStatistics>(entity.TimePatternStatsJSON),
            UserBehaviorStats = new UserBehaviorStatistics() // Initialize with empty stats
        };
    }

    /// <summary>
    /// Returns null for null or empty text and for any exception during deserialization, such as
    /// malformed JSON, so one bad column does not fail the whole conversion. The JSON text null
    /// also yields null.
    /// </summary>
    private T? DeserializeOrNull<T>(string json) where T : class
    {
        if (string.IsNullOrEmpty(json))
            return null;

        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch
        {
            return null;
        }
    }

    #endregion
}
